-- Sustituye a la base de datos del sistema de nómina ADAM (SQL Server, una por empresa ADAM), de la que RH lee
-- trabajadores, periodos y recibos por la cadena de conexión de RH.EmpresasAdam, y a la que RH manda incidencias y
-- descuentos. stubs/SqlServer/start la carga en su propia base "<base>_adam"; el sustituto de SQL Server la sirve a
-- quien pide "Initial Catalog=adam". Son las tablas de ADAM que leen las consultas de ADAMService (trabajadores_grales,
-- plazas, puestos, agrupaciones) y las que hacen falta para sus funciones; los datos los pone quien la usa.
create schema if not exists dbo;

create table dbo.companias (
    compania varchar(10) primary key,
    razon_social varchar(250) not null,
    rfc varchar(13) not null,
    registro_patronal varchar(30) not null default '',
    entidad varchar(5) not null default ''
);

create table dbo.clases_nomina (
    clase_nomina varchar(10) primary key,
    descripcion varchar(100) not null
);

-- periodicidad: la descripción del SAT (Semanal, Quincenal...).
create table dbo.tipos_nomina (
    tipo_nomina varchar(10) primary key,
    clase_nomina varchar(10) not null references dbo.clases_nomina,
    descripcion varchar(100) not null,
    periodicidad varchar(30) not null
);

create table dbo.periodos (
    compania varchar(10) not null references dbo.companias,
    tipo_nomina varchar(10) not null references dbo.tipos_nomina,
    anio integer not null,
    periodo integer not null,
    fecha_inicial date not null,
    fecha_final date not null,
    fecha_pago date not null,
    primary key (compania, tipo_nomina, anio, periodo)
);

create table dbo.trabajadores_grales (
    compania varchar(10) not null references dbo.companias,
    trabajador varchar(10) not null,
    nombre varchar(100) not null,
    apellido_paterno varchar(100) not null default '',
    apellido_materno varchar(100) not null default '',
    rfc varchar(13) not null default '',
    curp varchar(18) not null default '',
    imss varchar(11) not null default '',
    clase_nomina varchar(10) not null references dbo.clases_nomina,
    tipo_nomina varchar(10) not null references dbo.tipos_nomina,
    fecha_ingreso date not null,
    fecha_antiguedad date not null,
    fecha_baja date null,
    sueldo_diario numeric(18,4) not null default 0,
    salario_integrado numeric(18,4) not null default 0,
    sindicalizado boolean not null default false,
    tipo_regimen varchar(5) not null default '02',
    tipo_jornada varchar(5) not null default '01',
    tipo_contrato varchar(5) not null default '01',
    riesgo_puesto varchar(5) not null default '1',
    bodega varchar(50) not null default '',
    fecha_ultimo_aguinaldo date null,
    infonavit numeric(18,4) not null default 0,
    fonacot numeric(18,4) not null default 0,
    dias_vacaciones numeric(9,2) not null default 0,
    primary key (compania, trabajador)
);

create table dbo.puestos (
    puesto varchar(10) primary key,
    descripcion varchar(100) not null
);

create table dbo.plazas (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    puesto varchar(10) not null references dbo.puestos,
    primary key (compania, trabajador)
);

create table dbo.trab_plazas_bajas (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    puesto varchar(10) not null references dbo.puestos
);

-- Agrupaciones del trabajador (la 'DPTO' es su departamento).
create table dbo.datos_agr_trab (
    agrupacion varchar(10) not null,
    dato varchar(10) not null,
    descripcion varchar(100) not null,
    primary key (agrupacion, dato)
);

create table dbo.rel_trab_agr (
    trabajador varchar(10) not null,
    agrupacion varchar(10) not null,
    dato varchar(10) not null,
    primary key (trabajador, agrupacion),
    foreign key (agrupacion, dato) references dbo.datos_agr_trab
);

-- Conceptos de nómina: tipo 'P' percepción, 'D' deducción, 'O' otro pago, 'I' informativo (no entra al neto).
create table dbo.conceptos (
    concepto integer primary key,
    descripcion varchar(100) not null,
    tipo varchar(1) not null,
    clave varchar(10) not null default ''
);

-- Resultados de la nómina (liquidación 0 = ordinaria; otra = finiquito) por trabajador y concepto.
create table dbo.movimientos (
    compania varchar(10) not null,
    tipo_nomina varchar(10) not null,
    anio integer not null,
    periodo integer not null,
    numero_liquidacion integer not null default 0,
    fecha date not null,
    trabajador varchar(10) not null,
    concepto integer not null references dbo.conceptos,
    importe numeric(18,4) not null,
    gravado numeric(18,4) not null default 0,
    exento numeric(18,4) not null default 0,
    horas_extra numeric(9,2) not null default 0,
    tipo_horas_extra varchar(5) not null default '',
    dias_incapacidad integer not null default 0,
    tipo_incapacidad varchar(5) not null default '',
    foreign key (compania, trabajador) references dbo.trabajadores_grales
);

-- Variables del trabajador (sueldos variables de los últimos bimestres, en orden de secuencia).
create table dbo.variables (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    secuencia integer not null,
    valor numeric(18,4) not null,
    primary key (compania, trabajador, secuencia)
);

-- Días de vacaciones que el trabajador ya gozó.
create table dbo.vacaciones (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    fecha date not null,
    dias numeric(9,2) not null
);

-- Lo que RH manda: incidencias del kárdex (InterfazaIncidenciasADAM) y descuentos de fichas de cargo (InterfazaADAMFicha).
create table dbo.incidencias (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    fecha date not null,
    incidencia varchar(10) not null,
    folio varchar(50) not null default '',
    primary key (compania, trabajador, fecha, incidencia)
);

create table dbo.descuentos (
    compania varchar(10) not null,
    trabajador varchar(10) not null,
    tipo_nomina varchar(10) not null,
    anio integer not null,
    periodo integer not null,
    concepto integer not null,
    importe numeric(18,4) not null,
    folio varchar(50) not null,
    primary key (folio)
);

-- Combos de ADAMService.
create or replace function dbo.fxCompaniasCBO()
returns table ("Compania" varchar, "RazonSocial" varchar) language sql as $$
    select compania, razon_social from dbo.companias order by compania
$$;

create or replace function dbo.fxClaseNominaCBO()
returns table ("ClaseNomina" varchar, "Descripcion" varchar) language sql as $$
    select clase_nomina, descripcion from dbo.clases_nomina order by clase_nomina
$$;

create or replace function dbo.fxTipoNominaCBO(ClaseNomina varchar)
returns table ("TipoNomina" varchar, "Descripcion" varchar, "Periodicidad" varchar) language sql as $$
    select tipo_nomina, descripcion, periodicidad from dbo.tipos_nomina where clase_nomina = $1 order by tipo_nomina
$$;

create or replace function dbo.fxAnioCBO(Compania varchar, TipoNomina varchar)
returns table ("Anio" integer) language sql as $$
    select distinct anio from dbo.periodos where compania = $1 and tipo_nomina = $2 order by 1 desc
$$;

create or replace function dbo.fxPeriodo(Compania varchar, TipoNomina varchar, Anio integer)
returns table ("Periodo" integer, "FechaInicial" timestamp, "FechaFinal" timestamp, "FechaPago" timestamp) language sql as $$
    select periodo, fecha_inicial, fecha_final, fecha_pago from dbo.periodos
    where compania = $1 and tipo_nomina = $2 and anio = $3 order by periodo
$$;

-- Encabezado del recibo de un trabajador para una liquidación (ordinaria o finiquito), con totales de sus movimientos.
create or replace function dbo.fxReciboTit(Compania varchar, TipoNomina varchar, Anio integer, Periodo integer, NumeroLiquidacion integer)
returns table ("NumEmpleado" varchar, "Nombre" varchar, "Emisor" varchar, "RFCEmisor" varchar, "RegistroPatronal" varchar,
    "Compania" varchar, "TipoNomina" varchar, "Anio" integer, "Periodo" integer, "NumeroLiquidacion" integer, "Folio" varchar,
    "PeriodicidadPago" varchar, "FechaPago" timestamp, "FechaInicialPago" timestamp, "FechaFinalPago" timestamp, "FechaLiquidacion" timestamp,
    "NumDiasPagados" numeric, "FechaInicioRelLaboral" timestamp, "FechaAntiguedad" timestamp, "Sindicalizado" varchar, "TipoJornada" varchar,
    "TipoRegimen" varchar, "TipoContrato" varchar, "RiesgoPuesto" varchar, "SueldoBase" numeric, "SueldoBaseActual" numeric,
    "SalarioBaseCotApor" numeric, "ClaveEntFed" varchar, "Percepciones" numeric, "Deducciones" numeric, "OtrosPagos" numeric, "Neto" numeric,
    "SubsidioParaEmpleo" numeric, "W25" numeric, "SMO" numeric, "PRA" numeric) language sql as $$
    select t.trabajador, trim(concat_ws(' ', t.nombre, t.apellido_paterno, t.apellido_materno)), c.razon_social, c.rfc, c.registro_patronal,
           p.compania, p.tipo_nomina, p.anio, p.periodo, $5, p.anio || lpad(p.periodo::text, 3, '0') || lpad(t.trabajador, 10, '0'),
           n.periodicidad, max(m.fecha)::timestamp, p.fecha_inicial, p.fecha_final, max(m.fecha)::timestamp,
           (p.fecha_final - greatest(p.fecha_inicial, t.fecha_ingreso) + 1)::numeric, t.fecha_ingreso, t.fecha_antiguedad,
           case when t.sindicalizado then '1' else '0' end, t.tipo_jornada, case when $5 = 0 then t.tipo_regimen else '13' end,
           t.tipo_contrato, t.riesgo_puesto, t.salario_integrado, t.salario_integrado, t.salario_integrado, c.entidad,
           coalesce(sum(m.importe) filter (where k.tipo = 'P'), 0), coalesce(sum(m.importe) filter (where k.tipo = 'D'), 0),
           coalesce(sum(m.importe) filter (where k.tipo = 'O'), 0),
           coalesce(sum(m.importe) filter (where k.tipo in ('P', 'O')), 0) - coalesce(sum(m.importe) filter (where k.tipo = 'D'), 0),
           coalesce(sum(m.importe) filter (where k.tipo = 'O' and k.clave = '002'), 0),
           coalesce(sum(m.importe) filter (where m.concepto = 25), 0), coalesce(sum(m.importe) filter (where m.concepto = 26), 0),
           coalesce(sum(m.importe) filter (where m.concepto = 27), 0)
    from dbo.periodos p
    join dbo.tipos_nomina n on n.tipo_nomina = p.tipo_nomina
    join dbo.companias c on c.compania = p.compania
    join dbo.movimientos m on m.compania = p.compania and m.tipo_nomina = p.tipo_nomina and m.anio = p.anio and m.periodo = p.periodo
                          and m.numero_liquidacion = $5
    join dbo.trabajadores_grales t on t.compania = m.compania and t.trabajador = m.trabajador
    join dbo.conceptos k on k.concepto = m.concepto
    where p.compania = $1 and p.tipo_nomina = $2 and p.anio = $3 and p.periodo = $4
    group by t.trabajador, t.nombre, t.apellido_paterno, t.apellido_materno, c.razon_social, c.rfc, c.registro_patronal, c.entidad, p.compania,
             p.tipo_nomina, p.anio, p.periodo, n.periodicidad, p.fecha_inicial, p.fecha_final, t.fecha_ingreso, t.fecha_antiguedad, t.sindicalizado,
             t.tipo_jornada, t.tipo_regimen, t.tipo_contrato, t.riesgo_puesto, t.salario_integrado
    order by t.trabajador
$$;

-- Renglones del recibo: cada concepto del trabajador con su tipo de transacción (1 percepción, 2 deducción, 3 otro pago).
create or replace function dbo.fxReciboDet(Compania varchar, TipoNomina varchar, Anio integer, Periodo integer, NumeroLiquidacion integer)
returns table ("NumEmpleado" varchar, "NumConcepto" integer, "Concepto" varchar, "Clave" varchar, "TipoConcepto" varchar,
    "TipoTransaccion" integer, "Importe" numeric, "PercepcionGrav" numeric, "PercepcionExen" numeric, "HorasExtra" numeric,
    "TipoHorasExtra" varchar, "ImporteHorasExtra" numeric, "DiasIncapacidad" integer, "TipoIncapacidad" varchar, "SaldoAFavor" numeric,
    "Remanente" numeric) language sql as $$
    select m.trabajador, m.concepto, k.descripcion, k.clave, k.tipo,
           case k.tipo when 'P' then 1 when 'D' then 2 when 'O' then 3 else 0 end, m.importe, m.gravado, m.exento, m.horas_extra,
           m.tipo_horas_extra, case when m.horas_extra > 0 then m.importe else 0 end, m.dias_incapacidad, m.tipo_incapacidad, 0::numeric,
           0::numeric
    from dbo.movimientos m join dbo.conceptos k on k.concepto = m.concepto
    where m.compania = $1 and m.tipo_nomina = $2 and m.anio = $3 and m.periodo = $4 and m.numero_liquidacion = $5
    order by m.trabajador, m.concepto
$$;

-- Recibos de la nómina ordinaria de un periodo (ReciboNominaAdamService.LoadRecibosLST / LoadReciboDet).
create or replace function dbo.ReciboNominaTitV12_1(Compania varchar, ClaseNomina varchar, TipoNomina varchar, Anio integer, Periodo integer)
returns table ("NumEmpleado" varchar, "Nombre" varchar, "Emisor" varchar, "RFCEmisor" varchar, "RegistroPatronal" varchar,
    "Compania" varchar, "TipoNomina" varchar, "Anio" integer, "Periodo" integer, "NumeroLiquidacion" integer, "Folio" varchar,
    "PeriodicidadPago" varchar, "FechaPago" timestamp, "FechaInicialPago" timestamp, "FechaFinalPago" timestamp, "FechaLiquidacion" timestamp,
    "NumDiasPagados" numeric, "FechaInicioRelLaboral" timestamp, "FechaAntiguedad" timestamp, "Sindicalizado" varchar, "TipoJornada" varchar,
    "TipoRegimen" varchar, "TipoContrato" varchar, "RiesgoPuesto" varchar, "SueldoBase" numeric, "SueldoBaseActual" numeric,
    "SalarioBaseCotApor" numeric, "ClaveEntFed" varchar, "Percepciones" numeric, "Deducciones" numeric, "OtrosPagos" numeric, "Neto" numeric,
    "SubsidioParaEmpleo" numeric, "W25" numeric, "SMO" numeric, "PRA" numeric) language sql as $$
    select r.* from dbo.fxReciboTit($1, $3, $4, $5, 0) r
    join dbo.trabajadores_grales t on t.compania = $1 and t.trabajador = r."NumEmpleado" and t.clase_nomina = $2
$$;

create or replace function dbo.ReciboNominaDetV12(Compania varchar, ClaseNomina varchar, TipoNomina varchar, Anio integer, Periodo integer)
returns table ("NumEmpleado" varchar, "NumConcepto" integer, "Concepto" varchar, "Clave" varchar, "TipoConcepto" varchar,
    "TipoTransaccion" integer, "Importe" numeric, "PercepcionGrav" numeric, "PercepcionExen" numeric, "HorasExtra" numeric,
    "TipoHorasExtra" varchar, "ImporteHorasExtra" numeric, "DiasIncapacidad" integer, "TipoIncapacidad" varchar, "SaldoAFavor" numeric,
    "Remanente" numeric) language sql as $$
    select d.* from dbo.fxReciboDet($1, $3, $4, $5, 0) d
    join dbo.trabajadores_grales t on t.compania = $1 and t.trabajador = d."NumEmpleado" and t.clase_nomina = $2
$$;

-- Recibo del finiquito de un trabajador: la liquidación pagada en la fecha (el trabajador llega con espacios a la izquierda).
create or replace function dbo.ReciboFiniquitoTitV12(Compania varchar, TipoNomina varchar, Fecha timestamp, Trabajador varchar,
    NumeroLiquidacion integer)
returns table ("NumEmpleado" varchar, "Nombre" varchar, "Emisor" varchar, "RFCEmisor" varchar, "RegistroPatronal" varchar,
    "Compania" varchar, "TipoNomina" varchar, "Anio" integer, "Periodo" integer, "NumeroLiquidacion" integer, "Folio" varchar,
    "PeriodicidadPago" varchar, "FechaPago" timestamp, "FechaInicialPago" timestamp, "FechaFinalPago" timestamp, "FechaLiquidacion" timestamp,
    "NumDiasPagados" numeric, "FechaInicioRelLaboral" timestamp, "FechaAntiguedad" timestamp, "Sindicalizado" varchar, "TipoJornada" varchar,
    "TipoRegimen" varchar, "TipoContrato" varchar, "RiesgoPuesto" varchar, "SueldoBase" numeric, "SueldoBaseActual" numeric,
    "SalarioBaseCotApor" numeric, "ClaveEntFed" varchar, "Percepciones" numeric, "Deducciones" numeric, "OtrosPagos" numeric, "Neto" numeric,
    "SubsidioParaEmpleo" numeric, "W25" numeric, "SMO" numeric, "PRA" numeric) language sql as $$
    select r.* from (select distinct anio, periodo from dbo.movimientos
                     where compania = $1 and tipo_nomina = $2 and fecha = $3::date and trabajador = trim($4) and numero_liquidacion = $5) m
    cross join lateral dbo.fxReciboTit($1, $2, m.anio, m.periodo, $5) r
    where r."NumEmpleado" = trim($4)
$$;

create or replace function dbo.ReciboFiniquitoDetV12(Compania varchar, TipoNomina varchar, Fecha timestamp, Trabajador varchar,
    NumeroLiquidacion integer)
returns table ("NumEmpleado" varchar, "NumConcepto" integer, "Concepto" varchar, "Clave" varchar, "TipoConcepto" varchar,
    "TipoTransaccion" integer, "Importe" numeric, "PercepcionGrav" numeric, "PercepcionExen" numeric, "HorasExtra" numeric,
    "TipoHorasExtra" varchar, "ImporteHorasExtra" numeric, "DiasIncapacidad" integer, "TipoIncapacidad" varchar, "SaldoAFavor" numeric,
    "Remanente" numeric) language sql as $$
    select d.* from (select distinct anio, periodo from dbo.movimientos
                     where compania = $1 and tipo_nomina = $2 and fecha = $3::date and trabajador = trim($4) and numero_liquidacion = $5) m
    cross join lateral dbo.fxReciboDet($1, $2, m.anio, m.periodo, $5) d
    where d."NumEmpleado" = trim($4)
$$;

-- Datos del trabajador para la cédula de finiquito (CedulaFiniquitoService).
create or replace function dbo.fxTrabajadorIngreso(Compania varchar, Trabajador varchar)
returns table ("FechaIngreso" timestamp, "FechaAntiguedad" timestamp, "Departamento" varchar, "Bodega" varchar, "Puesto" varchar,
    "Sindicalizado" boolean, "FechaUltimoAguinaldo" timestamp, "SueldoDiario" numeric, "SalarioIntegrado" numeric) language sql as $$
    select t.fecha_ingreso, t.fecha_antiguedad, coalesce(d.descripcion, ''), t.bodega, coalesce(pu.descripcion, pb.descripcion, ''),
           t.sindicalizado, t.fecha_ultimo_aguinaldo, t.sueldo_diario, t.salario_integrado
    from dbo.trabajadores_grales t
    left join dbo.rel_trab_agr r on r.trabajador = t.trabajador and r.agrupacion = 'DPTO'
    left join dbo.datos_agr_trab d on d.agrupacion = r.agrupacion and d.dato = r.dato
    left join dbo.plazas p on p.compania = t.compania and p.trabajador = t.trabajador
    left join dbo.puestos pu on pu.puesto = p.puesto
    left join lateral (select x.descripcion from dbo.trab_plazas_bajas b join dbo.puestos x on x.puesto = b.puesto
                       where b.compania = t.compania and b.trabajador = t.trabajador limit 1) pb on true
    where t.compania = $1 and t.trabajador = trim($2)
$$;

create or replace function dbo.fxTrabajadorVariables(Compania varchar, Trabajador varchar)
returns table ("Compania" varchar, "Trabajador" varchar, "Secuencia" integer, "VariableTrabajador" numeric) language sql as $$
    select compania, trabajador, secuencia, valor from dbo.variables where compania = $1 and trabajador = trim($2) order by secuencia
$$;

-- Sueldo diario: el promedio por día de las percepciones de los últimos 12 meses hasta la fecha, y el de la última nómina.
create or replace function dbo.fxTrabajadorSueldoAcumulado(Compania varchar, Trabajador varchar, Fecha timestamp) returns numeric language sql as $$
    select round(coalesce(sum(m.importe), 0) / greatest((select sum(p.fecha_final - p.fecha_inicial + 1) from dbo.periodos p
            where (p.compania, p.tipo_nomina, p.anio, p.periodo) in (select distinct compania, tipo_nomina, anio, periodo from dbo.movimientos
                   where compania = $1 and trabajador = trim($2) and fecha between $3::date - 365 and $3::date and numero_liquidacion = 0)), 1), 2)
    from dbo.movimientos m join dbo.conceptos k on k.concepto = m.concepto and k.tipo = 'P'
    where m.compania = $1 and m.trabajador = trim($2) and m.fecha between $3::date - 365 and $3::date and m.numero_liquidacion = 0
$$;

create or replace function dbo.fxTrabajadorSueldoUltimaNomina(Compania varchar, Trabajador varchar, Fecha timestamp) returns numeric language sql as $$
    select coalesce((select sum(m.importe) from dbo.movimientos m join dbo.conceptos k on k.concepto = m.concepto and k.tipo = 'P'
                     where m.compania = $1 and m.trabajador = trim($2) and m.numero_liquidacion = 0
                       and m.fecha = (select max(fecha) from dbo.movimientos where compania = $1 and trabajador = trim($2)
                                        and numero_liquidacion = 0 and fecha <= $3::date)), 0)
$$;

-- Importe acumulado de un concepto en el año de la fecha, hasta la fecha.
create or replace function dbo.fxAcumuladoImporteConcepto(Concepto integer, Compania varchar, Trabajador varchar, Fecha timestamp)
returns numeric language sql as $$
    select coalesce(sum(importe), 0) from dbo.movimientos
    where concepto = $1 and compania = $2 and trabajador = trim($3) and fecha between date_trunc('year', $4)::date and $4::date
$$;

create or replace function dbo.fxTrabajadorInfonavitFonacot(Compania varchar, Trabajador varchar)
returns table ("Infonavit" numeric, "Fonacot" numeric) language sql as $$
    select infonavit, fonacot from dbo.trabajadores_grales where compania = $1 and trabajador = trim($2)
$$;

-- Días de vacaciones pendientes a la fecha: los del año de antigüedad en curso menos los gozados desde su aniversario.
create or replace function dbo.fxTrabajadorVacacionesPendientes(Compania varchar, Trabajador varchar, Fecha timestamp) returns numeric language sql as $$
    select coalesce((select dias_vacaciones from dbo.trabajadores_grales where compania = $1 and trabajador = trim($2)), 0)
         - coalesce((select sum(v.dias) from dbo.vacaciones v join dbo.trabajadores_grales t on t.compania = v.compania and t.trabajador = v.trabajador
                     where v.compania = $1 and v.trabajador = trim($2) and v.fecha <= $3::date
                       and v.fecha >= (t.fecha_antiguedad + make_interval(years => extract(year from age($3::date, t.fecha_antiguedad))::int))::date), 0)
$$;
