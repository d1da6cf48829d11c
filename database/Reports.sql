-- Esquema Reports (FensaLin, 018): reportes que la aplicación de Geomarketing lee de Dorrivan (DorrivanZalteza; aquí la
-- misma base).
create schema if not exists Reports;

-- Días hábiles (lunes a sábado) del mes de la fecha, numerados, y si ya transcurrieron (ReporteService.getDiasHabiles)
create or replace function Reports.InfoDiasHabilesSEL(Fecha timestamp)
returns table ("Fecha" date, "DiaHabil" integer, "DiasHabilesMes" integer, "Transcurrido" boolean) language sql stable as $$
    with dias as (
        select d::date as fecha from generate_series(date_trunc('month', $1), date_trunc('month', $1) + interval '1 month - 1 day', interval '1 day') d
        where extract(isodow from d) < 7
    )
    select fecha, (row_number() over (order by fecha))::integer, (count(*) over ())::integer, fecha <= $1::date from dias order by fecha
$$;
