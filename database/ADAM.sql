-- Esquema ADAM (RH, 011): la interfaz con el sistema de nómina ADAM desde la base de Miratix. ADAM es otra base (una por
-- empresa ADAM, con la cadena de conexión de RH.EmpresasAdam); aquí se llega a ella con dblink: su "Initial Catalog" X es la
-- base "<esta base>_x" del mismo servidor, como la sirve el sustituto de SQL Server (stubs/Adam/adam.sql en pruebas).
create schema if not exists ADAM;
create extension if not exists dblink;

-- Cadena de dblink a la base de ADAM de una empresa ADAM.
create or replace function ADAM.fxConexion(IdEmpresaAdam integer) returns varchar language plpgsql stable as $$
declare cadena varchar; catalogo varchar;
begin
    select e."CadenaConexion" into cadena from RH.EmpresasAdam e where e."IdEmpresaAdam" = $1;
    if cadena is null then
        raise exception 'La empresa de ADAM % no existe.', $1;
    end if;
    catalogo := lower(trim((regexp_match(cadena, '(?:initial catalog|database)\s*=\s*([^;]+)', 'i'))[1]));
    if catalogo is null then
        raise exception 'La cadena de conexión de la empresa de ADAM % no indica la base.', $1;
    end if;
    return format('dbname=%s user=postgres port=%s', current_database() || '_' || catalogo, current_setting('port'));
end $$;

-- Conceptos que se movieron en la nómina de ADAM de la compañía sin cuenta contable en Miratix (RH.ConceptosAdam de la
-- compañía sin cuenta, o sin concepto), con un trabajador que los tiene (CuentaFaltanteADAM).
create or replace function ADAM.fxCuentasFaltantes(Compania varchar, clase_nomina varchar, tipo_nomina varchar, anio integer, periodoAdam integer,
    numero_liquidacion integer, TipoPolizaAdam varchar)
returns table ("Cuenta" varchar, "Trabajador" varchar) language sql as $$
    select 'Concepto ' || m.concepto || ' ' || m.descripcion, min(m.trabajador)
    from RH.Companias c
    cross join lateral dblink(ADAM.fxConexion(c."IdEmpresaAdam"), format(
        'select m.concepto, k.descripcion, m.trabajador from dbo.movimientos m join dbo.conceptos k on k.concepto = m.concepto
           join dbo.trabajadores_grales t on t.compania = m.compania and t.trabajador = m.trabajador
         where m.compania = %L and t.clase_nomina = %L and m.tipo_nomina = %L and m.anio = %s and m.periodo = %s and m.numero_liquidacion = %s
           and k.tipo <> %L', $1, $2, $3, $4, $5, $6, 'I')) as m(concepto integer, descripcion varchar, trabajador varchar)
    left join RH.ConceptosAdam a on a."IdCompania" = c."IdCompania" and a."Concepto" = m.concepto and a."Activo"
    left join Accounting.Cuentas k on k."IdCuenta" = a."IdCuenta"
    where c."Codigo" = $1 and c."Activo" and k."IdCuenta" is null
    group by m.concepto, m.descripcion
    order by m.concepto
$$;

-- Póliza contable de una nómina de ADAM: cargo a la cuenta de cada concepto de percepción y otro pago, abono a la de cada
-- deducción y abono del neto a la cuenta del banco de la empresa ADAM. Falla si falta alguna cuenta (ADAM.fxCuentasFaltantes).
create or replace function ADAM.PolizasImportar(IdEmpresaAdam integer, Compania varchar, clase_nomina varchar, tipo_nomina varchar, anio integer,
    periodoAdam integer, numero_liquidacion integer, TipoPolizaAdam varchar, IdSucursal integer, UserUpdate integer, PCUpdate varchar)
returns void language plpgsql as $$
#variable_conflict use_variable
declare faltante record; poliza varchar := ''; fecha date; r record; banco integer; cargos numeric := 0; abonos numeric := 0;
begin
    select * into faltante from ADAM.fxCuentasFaltantes(Compania, clase_nomina, tipo_nomina, anio, periodoAdam, numero_liquidacion, TipoPolizaAdam) limit 1;
    if found then
        raise exception 'Falta la cuenta contable del % (trabajador %).', faltante."Cuenta", faltante."Trabajador";
    end if;
    select b."IdCuenta" into banco from RH.EmpresasAdam e join Accounting.Bancos b on b."IdBanco" = e."Banco" where e."IdEmpresaAdam" = IdEmpresaAdam;
    if coalesce(banco, 0) = 0 then
        raise exception 'El banco de la empresa de ADAM % no tiene cuenta contable.', IdEmpresaAdam;
    end if;
    drop table if exists pg_temp.adam_poliza;
    create temporary table adam_poliza on commit drop as
    select a."IdCuenta", case when m.tipo = 'D' then 'A' else 'C' end as afectador, sum(m.importe) as importe, min(m.fecha) as fecha,
           'Concepto ' || m.concepto || ' ' || m.descripcion as referencia
    from dblink(ADAM.fxConexion(IdEmpresaAdam), format(
        'select m.concepto, k.descripcion, k.tipo, m.importe, m.fecha from dbo.movimientos m join dbo.conceptos k on k.concepto = m.concepto
           join dbo.trabajadores_grales t on t.compania = m.compania and t.trabajador = m.trabajador
         where m.compania = %L and t.clase_nomina = %L and m.tipo_nomina = %L and m.anio = %s and m.periodo = %s and m.numero_liquidacion = %s
           and k.tipo <> %L', Compania, clase_nomina, tipo_nomina, anio, periodoAdam, numero_liquidacion, 'I'))
        as m(concepto integer, descripcion varchar, tipo varchar, importe numeric, fecha date)
    join RH.Companias c on c."Codigo" = Compania and c."IdEmpresaAdam" = IdEmpresaAdam
    join RH.ConceptosAdam a on a."IdCompania" = c."IdCompania" and a."Concepto" = m.concepto and a."Activo"
    group by a."IdCuenta", m.concepto, m.descripcion, m.tipo;
    select min(p.fecha), coalesce(sum(p.importe) filter (where p.afectador = 'C'), 0), coalesce(sum(p.importe) filter (where p.afectador = 'A'), 0)
    into fecha, cargos, abonos from adam_poliza p;
    if fecha is null then
        raise exception 'La nómina %/%/% periodo % de ADAM no tiene movimientos.', Compania, tipo_nomina, anio, periodoAdam;
    end if;
    poliza := Accounting.PolizasTitUPD(poliza, fecha, now(), IdSucursal, UserUpdate, PCUpdate, fecha::timestamptz, 0,
        coalesce((select t."IdPolizaTipo" from Accounting.PolizasTipos t where t."Codigo" = TipoPolizaAdam), 0), 2, 0, 0, 1, cargos, cargos,
        format('Nómina ADAM %s %s %s/%s liquidación %s', Compania, tipo_nomina, anio, periodoAdam, numero_liquidacion));
    for r in select * from adam_poliza order by afectador desc, referencia loop
        perform Accounting.PolizasDetUPD(0, poliza, fecha, r."IdCuenta", r.afectador, r.importe, Referencia => r.referencia);
    end loop;
    perform Accounting.PolizasDetUPD(0, poliza, fecha, banco, 'A', cargos - abonos, Referencia => 'Neto a pagar');
end $$;
