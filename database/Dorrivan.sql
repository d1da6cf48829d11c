-- Sustituto de la base de Dorrivan que FensaLin lee por su servidor enlazado (Configuracion/Custom/Dorrivan, ServidorEnlazado):
-- el sustituto de SQL Server lee [servidor].Dorrivan.Credit.X como dorrivan_credit.X de esta misma base. Sólo el estado de cuenta
-- que lee PedidoFacade.DesglozarAbonos, con las columnas que lee; son otras tablas que Credit.EstadosCuenta y Credit.Conceptos de
-- Miratix. Ninguna acción del programa las escribe: las llena Dorrivan (abonos con Afectador 'A', IdReferencia el pedido).
create schema if not exists dorrivan_credit;

create table if not exists dorrivan_credit.Conceptos (
    "IdConcepto" integer primary key,
    "Afectador" varchar(1) not null
);

create table if not exists dorrivan_credit.EstadosCuenta (
    "IdConcepto" integer not null references dorrivan_credit.Conceptos,
    "IdReferencia" varchar(50) not null,
    "Importe" numeric(18,4) not null,
    "Fecha" timestamp not null
);
