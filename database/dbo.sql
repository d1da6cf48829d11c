-- == Apoyo del sustituto TDS ==
-- Sustituye a SQL Server: lo que stubs/SqlServer necesita en la base PostgreSQL (reglas en /work/brief/DB.md,
-- "Sustituto TDS"). Este archivo se carga primero; los objetos dbo del producto van debajo de esta sección.
create schema if not exists dbo;

-- bit ↔ boolean: el texto SQL del código compara y asigna columnas bit con 0/1 (WHERE Reprocesada=0,
-- SET Activo = 1), como permite SQL Server.
create or replace function public.tds_bool_eq_int(boolean, integer) returns boolean
    language sql immutable as $$ select $1 = ($2 <> 0) $$;
create or replace function public.tds_bool_ne_int(boolean, integer) returns boolean
    language sql immutable as $$ select $1 <> ($2 <> 0) $$;
create or replace function public.tds_int_eq_bool(integer, boolean) returns boolean
    language sql immutable as $$ select ($1 <> 0) = $2 $$;
create or replace function public.tds_int_ne_bool(integer, boolean) returns boolean
    language sql immutable as $$ select ($1 <> 0) <> $2 $$;
create operator public.= (leftarg = boolean, rightarg = integer, function = public.tds_bool_eq_int, commutator = =, negator = <>);
create operator public.<> (leftarg = boolean, rightarg = integer, function = public.tds_bool_ne_int, commutator = <>, negator = =);
create operator public.= (leftarg = integer, rightarg = boolean, function = public.tds_int_eq_bool, commutator = =, negator = <>);
create operator public.<> (leftarg = integer, rightarg = boolean, function = public.tds_int_ne_bool, commutator = <>, negator = =);
update pg_cast set castcontext = 'a'
 where castsource = 'integer'::regtype and casttarget = 'boolean'::regtype;

-- Configuración del servidor: Configuration/DatabaseSource (Server.Configuration.GetValue/GetSection/SetValue).
create table dbo.ParametrosConfiguracion (
    "Path" varchar(256) not null,
    "Key" varchar(128) not null,
    "Value" text,
    primary key ("Path", "Key")
);

create or replace function dbo.fxParamGetValue(Path varchar, Key varchar) returns text
    language sql stable as $$
    select c."Value" from dbo.ParametrosConfiguracion c where c."Path" = Path and c."Key" = Key
$$;

create or replace function dbo.fxParamGetSection(Path varchar) returns table ("Key" varchar, "Value" text)
    language sql stable as $$
    select c."Key", c."Value" from dbo.ParametrosConfiguracion c where c."Path" = Path order by c."Key"
$$;

create or replace function dbo.spParamSetValue(Path varchar, Key varchar, Value text) returns void
    language sql as $$
    insert into dbo.ParametrosConfiguracion ("Path", "Key", "Value") values (Path, Key, Value)
    on conflict ("Path", "Key") do update set "Value" = excluded."Value"
$$;

-- == Fin del apoyo del sustituto TDS ==

