-- Filas mínimas para arrancar (se carga al final): usuario "system" (Server.Initialize inicia sesión con él),
-- una empresa, una sucursal y un usuario ordinario para entrar.
-- Contraseñas: se guardan como las deja CryptManager.Encrypt del kernel (AES-256-ECB, base64; sustituto de Chilkat).
--   system: el literal de Server.cs "<SYSTEM_USER_PASSWORD>"
--   admin:  admin

insert into dbo.Empresas ("IdEmpresa", "Codigo", "Nombre", "NombreLargo") overriding system value
values (1, 'EMP01', 'Empresa Miratix', 'Empresa Miratix');

insert into dbo.Sucursales ("IdSucursal", "Codigo", "IdEmpresa", "Nombre", "NombreLargo") overriding system value
values (1, 'SUC01', 1, 'Matriz', 'Matriz');

insert into dbo.Personas ("IdPersona", "Codigo", "IdEmpresa", "IdSucursal", "Nombre") overriding system value
values (1, 'system', 1, 1, 'Sistema'),
       (2, 'admin', 1, 1, 'Administrador');

insert into dbo.Usuarios ("IdUsuario", "Codigo", "IdEmpresa", "IdSucursal", "IdPersona", "Password", "IsAdministrator") overriding system value
values (1, 'system', 1, 1, 1, 'S5I7IPxsi+hdBvW4xrlFJhU/wQP56r2LpX2maNEV+2I=', true),
       (2, 'admin', 1, 1, 2, '44w4ldaUgGSeSyDzvXN4PA==', true);

insert into dbo.SucursalesUsuarios ("IdSucursal", "IdUsuario") values (1, 1), (1, 2);

-- Las identidades siguen después de las filas semilla
select setval(pg_get_serial_sequence('dbo.empresas', 'IdEmpresa'), (select max("IdEmpresa") from dbo.Empresas));
select setval(pg_get_serial_sequence('dbo.sucursales', 'IdSucursal'), (select max("IdSucursal") from dbo.Sucursales));
select setval(pg_get_serial_sequence('dbo.personas', 'IdPersona'), (select max("IdPersona") from dbo.Personas));
select setval(pg_get_serial_sequence('dbo.usuarios', 'IdUsuario'), (select max("IdUsuario") from dbo.Usuarios));

-- == Cola de trabajos (ayudante "cola") ==
-- Origen de trabajos del kernel: KERNEL_BROADCAST (Notification/JobBroadcast, en el ensamblado Miratix.Kernel) propaga
-- los eventos en espera; se encola desde las programaciones (dbo.Schedules) ligadas a él en dbo.JobSchedules.
insert into dbo.Ensamblados ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Ensamblado")
select 'MIRATIX_KERNEL', 1, 1, 'Miratix Kernel', 'Miratix.Kernel'
where not exists (select 1 from dbo.Ensamblados where "Ensamblado" = 'Miratix.Kernel');

insert into dbo.JobOrigenes ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdEnsamblado", "Clase", "MaxReintentos")
select 'KERNEL_BROADCAST', 1, 1, 'Propagación de eventos', e."IdEnsamblado", 'Miratix.Kernel.Notification.JobBroadcast', 0
from dbo.Ensamblados e where e."Ensamblado" = 'Miratix.Kernel'
order by e."IdEnsamblado" limit 1
on conflict do nothing;

-- == Fin de cola ==

-- ==== Kernel (009) ====
insert into dbo.CatalogosCustom ("Entidad", "IdEmpresa") values ('Documents.Tipos', 1) on conflict do nothing;

-- Tipo del documento de ejemplo de 013 (MovimientoService, Inventory.MovimientosTit)
select Documents.TipoSemilla('INV_ENT', 'Entrada de inventario (ejemplo)', array['CAPTURA:Capturar:Capturado', 'AUTORIZA:Autorizar:Autorizado', 'APLICA:Aplicar:Aplicado']);

-- Listas que ningún código escribe y que los catálogos piden: la categoría de módulos 1 (ModuloService.Create pone los
-- nodos nuevos en ella) y los tipos de proceso (ProcesoService exige uno)
insert into dbo.ModulosCategorias ("IdModuloCategoria", "Nombre") overriding system value values (1, 'General');
insert into dbo.ProcesosTipos ("IdProcesoTipo", "Nombre") overriding system value values (1, 'Catálogo'), (2, 'Documento'), (3, 'Reporte'), (4, 'Proceso');
select setval(pg_get_serial_sequence('dbo.moduloscategorias', 'IdModuloCategoria'), 1);
select setval(pg_get_serial_sequence('dbo.procesostipos', 'IdProcesoTipo'), 4);

-- Servidor de Reporting Services de ReportService (informes del kernel, RH y Crédito): el sustituto de stubs/ReportServer.
insert into dbo.ParametrosConfiguracion ("Path", "Key", "Value") values
    ('System/Reports', 'ReportServerUrl', 'http://127.0.0.1:14350/ReportServer')
on conflict do nothing;
-- ==== Contabilidad: contabilidad general (004) ====
-- Tipos de documento de contabilidad y sus flujos (ver database/Documents.sql). El ejercicio corre las actividades
-- OPEN y CLOSE de EjercicioService; el periodo se abre y cierra en sus pasos; la póliza se afecta en AFECTAR.
select Documents.TipoSemilla('ACCOUNTING_EXERCISE', 'Ejercicio contable', array['ABRIR:Abrir:Abierto', 'CERRAR:Cerrar:Cerrado']);
select Documents.TipoSemilla('ACCOUNTING_PERIODO', 'Periodo contable', array['ABRIR:Abrir:Abierto', 'CERRAR:Cerrar:Cerrado']);
select Documents.TipoSemilla('ACCOUNTING_POLIZA', 'Póliza contable', array['CAPTURA:Capturar:Capturada', 'AFECTAR:Afectar:Afectada']);
insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden")
select t."IdTipo", a.tag, a.descripcion, a.orden from Documents.Tipos t
cross join (values ('OPEN', 'Abrir el ejercicio y generar sus periodos', 1), ('CLOSE', 'Cerrar el ejercicio', 2)) a(tag, descripcion, orden)
where t."Codigo" = 'ACCOUNTING_EXERCISE';
insert into Documents.WorkflowActividades ("IdTipoDocumento", "IdWorkflowStep", "IdActividad")
select a."IdTipoDocumento", case a."Tag" when 'OPEN' then 1 else 2 end, a."IdActividad"
from Documents.Actividades a join Documents.Tipos t on t."IdTipo" = a."IdTipoDocumento" where t."Codigo" = 'ACCOUNTING_EXERCISE';
select Documents.TipoSemilla('ACCOUNTING_FICHA', 'Ficha contable', array['CAPTURA:Capturar:Capturada', 'APLICAR:Aplicar:Aplicada']);
select Documents.TipoSemilla('ACCOUNTING_NOTA', 'Nota de crédito', array['CAPTURA:Capturar:Capturada', 'TIMBRAR:Timbrar:Timbrada']);
insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden")
select t."IdTipo", 'TIMBRAR', 'Generar y timbrar el comprobante de egreso', 1 from Documents.Tipos t where t."Codigo" = 'ACCOUNTING_NOTA';
insert into Documents.WorkflowActividades ("IdTipoDocumento", "IdWorkflowStep", "IdActividad")
select a."IdTipoDocumento", 2, a."IdActividad" from Documents.Actividades a join Documents.Tipos t on t."IdTipo" = a."IdTipoDocumento"
where t."Codigo" = 'ACCOUNTING_NOTA';

-- ==== Inventario (008) ====
-- Tipos de documento que buscan por etiqueta EntradaService, SalidaService, TraspasoService y TransferenciaService, con su
-- flujo; cada paso lleva la actividad del mismo Tag, que el servicio ejecuta al avanzar (APPLY aplica al inventario;
-- la transferencia se aparta, se envía y al recibirse (ACEPTAR, con idAlmacenDestino) se aplica).
select Documents.TipoSemilla('INVENTORY_ENTRADA', 'Entrada de almacén', array['APPLY:Aplicar:Aplicada']);
select Documents.TipoSemilla('INVENTORY_SALIDA', 'Salida de almacén', array['APPLY:Aplicar:Aplicada']);
select Documents.TipoSemilla('INVENTORY_TRASPASO', 'Traspaso entre almacenes', array['APPLY:Aplicar:Aplicado']);
select Documents.TipoSemilla('INVENTORY_TRANSFERENCIA', 'Transferencia entre sucursales',
    array['APARTAR:Apartar:Apartada', 'TRANSITAR:Enviar:En tránsito', 'ACEPTAR:Recibir:Recibida']);
insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden")
select w."IdTipoDocumento", w."Tag", w."ActionText", w."IdWorkflowStep"
from Documents.Workflow w join Documents.Tipos t on t."IdTipo" = w."IdTipoDocumento"
where t."Codigo" in ('INVENTORY_ENTRADA', 'INVENTORY_SALIDA', 'INVENTORY_TRASPASO', 'INVENTORY_TRANSFERENCIA');
insert into Documents.WorkflowActividades ("IdTipoDocumento", "IdWorkflowStep", "IdActividad")
select w."IdTipoDocumento", w."IdWorkflowStep", a."IdActividad"
from Documents.Workflow w join Documents.Actividades a on a."IdTipoDocumento" = w."IdTipoDocumento" and a."Tag" = w."Tag"
join Documents.Tipos t on t."IdTipo" = w."IdTipoDocumento"
where t."Codigo" in ('INVENTORY_ENTRADA', 'INVENTORY_SALIDA', 'INVENTORY_TRASPASO', 'INVENTORY_TRANSFERENCIA');
-- ==== Crédito (005) ====
-- Tipos de documento de Crédito (los servicios los buscan por su TAG): pasos en orden y, en cada paso, la actividad del
-- mismo nombre que ejecuta su servicio ('' = ninguna)
do $do$
declare r record; tipo integer; act integer; i integer;
begin
    for r in select * from (values
        ('CREDIT_CUENTAPORCOBRAR', 'Cuenta por cobrar', array['APPLY:Aplicar:Aplicada', 'INVOICE:Facturar:Facturada'], array['APPLY', 'INVOICE']),
        ('CREDIT_COBRANZA', 'Cobranza', array['APPLY:Aplicar:Aplicada'], array['APPLY']),
        ('CREDIT_NOTA', 'Nota de crédito', array['TIMBRAR:Timbrar:Timbrada'], array['TIMBRAR']),
        ('CREDIT_ANTICIPO', 'Anticipo', array['FACTURAR:Facturar:Facturado', 'SALDAR:Saldar:Saldado'], array['FACTURAR', 'SALDAR']),
        ('CREDIT_DEPOSIT', 'Depósito', array['APPLY:Aplicar:Aplicado'], array['']),
        ('CREDIT_FACTURAS', 'Factura', array['APPLY:Emitir:Emitida'], array['']),
        ('CREDIT_COMPROBANTEPAGO', 'Comprobante de pago', array['APPLY:Aplicar:Aplicado'], array['APPLY'])) v(codigo, nombre, pasos, actividades)
    loop
        if exists (select 1 from Documents.Tipos t where t."Codigo" = r.codigo) then
            continue;
        end if;
        tipo := Documents.TipoSemilla(r.codigo, r.nombre, r.pasos);
        for i in 1 .. array_length(r.actividades, 1) loop
            if r.actividades[i] <> '' then
                insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden") values (tipo, r.actividades[i], r.actividades[i], i)
                returning "IdActividad" into act;
                insert into Documents.WorkflowActividades values (tipo, i, act);
            end if;
        end loop;
    end loop;
end $do$;
-- ==== RH (011) ====
-- Tipos de documento de RH (los servicios los buscan por su TAG): pasos en orden y, en cada paso, las actividades que
-- ejecuta su servicio (separadas por coma; '' = ninguna)
do $do$
declare r record; tipo integer; act integer; i integer; t varchar;
begin
    for r in select * from (values
        ('RH_NOMINA', 'Nómina', array['CAPTURA:Capturar:Capturada', 'AUTORIZA:Autorizar:Autorizada'], array['', '']),
        ('RH_RECIBOS_NOMINA', 'Recibo de nómina', array['INVOICE:Timbrar:Timbrado'], array['INVOICE']),
        ('RH_RECIBOS_NOMINA_ADAM', 'Recibo de nómina de ADAM', array['FACTURAR_RECIBO:Timbrar:Timbrado'], array['FACTURAR_RECIBO']),
        ('PROGRAMACION_RECIBO_ADAM', 'Programación de recibos de ADAM', array['PROGRAMA:Programar:Programada'], array['']),
        ('RH_VACATION_REQUEST', 'Solicitud de vacaciones', array['AUTORIZA:Autorizar:Autorizada'], array['DISCOUNT,KARDEX']),
        ('RH_FICHAS_CARGO', 'Ficha de cargo', array['APPLY:Aplicar:Aplicada', 'AUTHORIZE:Autorizar:Autorizada'], array['APPLY', 'AUTHORIZE'])
        ) v(codigo, nombre, pasos, actividades)
    loop
        if exists (select 1 from Documents.Tipos x where x."Codigo" = r.codigo) then
            continue;
        end if;
        tipo := Documents.TipoSemilla(r.codigo, r.nombre, r.pasos);
        for i in 1 .. array_length(r.actividades, 1) loop
            foreach t in array coalesce(string_to_array(nullif(r.actividades[i], ''), ','), '{}') loop
                insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden") values (tipo, t, t, i)
                returning "IdActividad" into act;
                insert into Documents.WorkflowActividades values (tipo, i, act);
            end loop;
        end loop;
    end loop;
end $do$;
-- Los recibos que genera el cálculo de la nómina (NominaService.GenerarRecibosNomina) van en la divisa 100, el peso mexicano
-- (así lo dice también PedidoService de FensaLin); el comprobante la busca además por su código MXN en la sucursal 0.
insert into Accounting.Divisas ("IdDivisa", "Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Decimales") values (100, 'MXN', 1, 0, 'Peso mexicano', 2)
on conflict do nothing;
select setval(pg_get_serial_sequence('accounting.divisas', 'IdDivisa'), (select max("IdDivisa") from Accounting.Divisas));
-- Rutas en el servidor de reportes de la cédula, el adeudo y el kárdex de asistencia del finiquito (CedulaFiniquitoService las
-- lee de Configuracion/RH/Finiquitos); el servidor es el de System/Reports.
insert into dbo.ParametrosConfiguracion ("Path", "Key", "Value") values
    ('Configuracion/RH/Finiquitos', 'ReporteCedula', '/RH/Finiquitos/CedulaFiniquito'),
    ('Configuracion/RH/Finiquitos', 'ReporteAdeudo', '/RH/Finiquitos/CedulaFiniquitoAdeudo'),
    ('Configuracion/RH/Finiquitos', 'ReporteKardex', '/RH/Finiquitos/KardexAsistencia')
on conflict do nothing;
-- ==== Contabilidad: comprobantes fiscales (004) ====
-- Tipos de documento que los servicios buscan por su etiqueta. El comprobante fiscal no avanza por pasos (se activa al
-- guardarse); la cancelación va APLICAR (manda la cancelación al SAT) y de ahí AUTORIZAR o RECHAZAR.
select Documents.TipoSemilla('ACCOUNTING_COMPROBANTE', 'Comprobante fiscal', array[]::varchar[]);
select Documents.TipoSemilla('ACCOUNTING_CANCELACION', 'Cancelación de comprobante fiscal',
    array['APLICAR:Solicitar cancelación:Cancelación solicitada', 'AUTORIZAR:Autorizar:Cancelación autorizada', 'RECHAZAR:Rechazar:Cancelación rechazada']);
update Documents.Workflow w set "NextStep" = 0 from Documents.Tipos t
where t."IdTipo" = w."IdTipoDocumento" and t."Codigo" = 'ACCOUNTING_CANCELACION' and w."Tag" = 'AUTORIZAR';
-- Actividades de cada paso (ComprobanteCancelacionService.ApplyActivity)
insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden")
select t."IdTipo", a.tag, a.descripcion, a.orden from Documents.Tipos t,
    (values ('CANCELAR_SAT', 'Cancelar los comprobantes ante el SAT', 1), ('CANCELAR_COMPROBANTE', 'Cancelar el comprobante en el sistema', 2),
            ('CANCELAR_RECHAZAR', 'Rechazo de la cancelación', 3)) a(tag, descripcion, orden)
where t."Codigo" = 'ACCOUNTING_CANCELACION'
  and not exists (select 1 from Documents.Actividades x where x."IdTipoDocumento" = t."IdTipo" and x."Tag" = a.tag);
insert into Documents.WorkflowActividades ("IdTipoDocumento", "IdWorkflowStep", "IdActividad")
select w."IdTipoDocumento", w."IdWorkflowStep", a."IdActividad"
from Documents.Workflow w join Documents.Tipos t on t."IdTipo" = w."IdTipoDocumento"
join Documents.Actividades a on a."IdTipoDocumento" = t."IdTipo"
    and a."Tag" = case w."Tag" when 'APLICAR' then 'CANCELAR_SAT' when 'AUTORIZAR' then 'CANCELAR_COMPROBANTE' else 'CANCELAR_RECHAZAR' end
where t."Codigo" = 'ACCOUNTING_CANCELACION'
on conflict do nothing;

-- Orígenes de los trabajos de la cola de la parte (Job*.cs, ensamblado Miratix.Business.Contabilidad). Los tres
-- primeros se encolan también desde una programación (dbo.Schedules ligada en dbo.JobSchedules).
insert into dbo.Ensamblados ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Ensamblado")
select 'MIRATIX_CONTABILIDAD', 1, 1, 'Miratix Contabilidad', 'Miratix.Business.Contabilidad'
where not exists (select 1 from dbo.Ensamblados where "Ensamblado" = 'Miratix.Business.Contabilidad');

insert into dbo.JobOrigenes ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdEnsamblado", "Clase", "MaxReintentos")
select j.codigo, 1, 1, j.nombre, e."IdEnsamblado", 'Miratix.Business.Contabilidad.' || j.clase, j.reintentos
from (values
    ('ACCOUNTING_ACEPTACION_RECHAZO', 'Solicitudes de cancelación pendientes de respuesta', 'JobAceptacionRechazo', 0),
    ('ACCOUNTING_COMPROBAR_CANCELACION', 'Cancelaciones en proceso ante el SAT', 'JobComprobanteCancelacion', 0),
    ('ACCOUNTING_EFO_DOWNLOAD', 'Descarga de la lista de EFO del SAT', 'JobEFODownloader', 2),
    ('ACCOUNTING_SEND_CFD', 'Envío de comprobante fiscal por correo', 'JobEnviarComprobante', 2),
    ('ACCOUNTING_COMPROBANTES_DESTINOS', 'Envío de comprobante fiscal a su destino', 'JobEnviarComprobantesDestinos', 2),
    ('ACCOUNTING_COMPROBANTES_EXPORT', 'Exportación de comprobantes fiscales', 'JobExportarComprobantes', 0),
    ('ACCOUNTING_COMPROBANTES_DOWNLOAD', 'Descarga de comprobantes fiscales (PDF y XML)', 'JobDescargarComprobantes', 0),
    ('ACCOUNTING_VALIDAR_COMPROBANTES', 'Vigencia en el SAT de los comprobantes del día', 'JobValidarComprobante', 0),
    ('ACCOUNTING_VALIDAR_RFC', 'RFC inscritos de los contribuyentes', 'JobValidarRFC', 0),
    ('ACCOUNTING_PLANTILLAS_COMPROBANTES', 'Descarga de plantillas del CFDI', 'JobPlantillaComprobante', 0)
) j(codigo, nombre, clase, reintentos)
join lateral (select "IdEnsamblado" from dbo.Ensamblados where "Ensamblado" = 'Miratix.Business.Contabilidad' order by 1 limit 1) e on true
on conflict do nothing;
-- == Fin de Contabilidad: comprobantes fiscales ==
-- ==== Ventas (016) ====
-- Tipos de documento de Ventas (VentaService y DevolucionService los buscan por su TAG). La venta se aplica (INVENTORY hace
-- la salida del almacén si la unidad de negocio afecta inventario en línea; CREDIT la cuenta por cobrar y, de contado, su
-- cobranza con las formas de pago del paso) y se factura (INVOICE); la devolución se aplica (INVENTORY: entrada y cantidades
-- devueltas de la venta; CFD: nota de crédito si la venta está facturada).
do $do$
declare r record; tipo integer; paso integer; act text; orden integer;
begin
    for r in select * from (values
        ('SALES_VENTA', 'Venta', array['APPLY:Aplicar:Aplicada', 'INVOICE:Facturar:Facturada'], array['INVENTORY,CREDIT', 'INVOICE']),
        ('SALES_DEVOLUCION', 'Devolución de venta', array['APPLY:Aplicar:Aplicada'], array['INVENTORY,CFD'])) v(codigo, nombre, pasos, actividades)
    loop
        if exists (select 1 from Documents.Tipos t where t."Codigo" = r.codigo) then
            continue;
        end if;
        tipo := Documents.TipoSemilla(r.codigo, r.nombre, r.pasos);
        orden := 0;
        for paso in 1 .. array_length(r.actividades, 1) loop
            foreach act in array string_to_array(r.actividades[paso], ',') loop
                orden := orden + 1;
                insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden") values (tipo, act, act, orden);
                insert into Documents.WorkflowActividades values (tipo, paso, currval(pg_get_serial_sequence('documents.actividades', 'IdActividad')));
            end loop;
        end loop;
    end loop;
end $do$;
-- La cobranza de contado de una venta (actividad CREDIT: CuentaPorCobrarService.GenerarAutoCobranza) es del tipo de cobro 1,
-- "el monto se obtiene de la suma del detalle", cuyo concepto abona a la cuenta por cobrar.
insert into Credit.Conceptos ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Afectador")
values ('COBRO_CONTADO', 1, 0, 'Cobro de contado', 'R')
on conflict do nothing;
insert into Credit.CobrosTipos ("IdCobroTipo", "Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdConcepto") overriding system value
select 1, 'CONTADO', 1, 0, 'Cobro de contado', c."IdConcepto" from Credit.Conceptos c where c."Codigo" = 'COBRO_CONTADO' and c."IdSucursal" = 0
on conflict do nothing;
select setval(pg_get_serial_sequence('credit.cobrostipos', 'IdCobroTipo'), (select max("IdCobroTipo") from Credit.CobrosTipos));
-- La nota de crédito de una devolución de venta facturada (DevolucionService.GenerarComprobanteEgreso) y su cobranza usan la
-- forma de pago 99 ("por definir") de Contabilidad y de Crédito.
insert into Accounting.FormasPago ("IdFormaPago", "Codigo", "IdEmpresa", "IdSucursal", "Nombre") values (99, '99', 1, 0, 'Por definir')
on conflict do nothing;
insert into Credit.FormasPago ("IdFormaPago", "Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdFormaPagoAccounting") values (99, '99', 1, 0, 'Por definir', 99)
on conflict do nothing;
select setval(pg_get_serial_sequence('accounting.formaspago', 'IdFormaPago'), (select max("IdFormaPago") from Accounting.FormasPago));
select setval(pg_get_serial_sequence('credit.formaspago', 'IdFormaPago'), (select max("IdFormaPago") from Credit.FormasPago));
-- ==== Mantenimiento (010) ====
-- Tipos de documento que buscan por etiqueta los servicios de Mantenimiento, con sus flujos. El paso APPLY de la requisición de
-- servicio lleva la actividad APPLY (RequisicionServicioService crea la orden); los pasos CERRAR de la orden y de la requisición de
-- refacciones y TERMINAR del servicio los atienden sus WorkflowNext (database/Maintenance.sql).
select Documents.TipoSemilla('MAINTENANCE_REQUISICION_SERVICIO', 'Requisición de servicio', array['APPLY:Aplicar:Aplicada']);
select Documents.TipoSemilla('MAINTENANCE_ORDEN', 'Orden de trabajo', array['PROGRAMAR:Programar:Programada', 'INICIAR:Iniciar:En proceso', 'CERRAR:Cerrar:Cerrada']);
select Documents.TipoSemilla('MAINTENANCE_ORDEN_SERVICIO', 'Servicio de orden de trabajo', array['INICIAR:Iniciar:En proceso', 'TERMINAR:Terminar:Terminado']);
select Documents.TipoSemilla('MAINTENANCE_SERVICIO_REQUISICION', 'Requisición de refacciones', array['SURTIR:Surtir:Surtida', 'CERRAR:Cerrar:Cerrada']);
insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden")
select t."IdTipo", 'APPLY', 'Genera la orden de trabajo', 1 from Documents.Tipos t
where t."Codigo" = 'MAINTENANCE_REQUISICION_SERVICIO'
  and not exists (select 1 from Documents.Actividades x where x."IdTipoDocumento" = t."IdTipo" and x."Tag" = 'APPLY');
insert into Documents.WorkflowActividades ("IdTipoDocumento", "IdWorkflowStep", "IdActividad")
select a."IdTipoDocumento", 1, a."IdActividad" from Documents.Actividades a join Documents.Tipos t on t."IdTipo" = a."IdTipoDocumento"
where t."Codigo" = 'MAINTENANCE_REQUISICION_SERVICIO' and a."Tag" = 'APPLY'
on conflict do nothing;

-- Liga de descarga de las versiones de las aplicaciones (AplicacionService.LoadLinkVersion: servidor de archivos del host) y
-- dirección del servicio de notificaciones a los dispositivos (DispositivosConfiguracionService.EnviaNotificacion): el sustituto de
-- stubs/Push (puerto MIRATIX_PUSH_PORT, 14320 por omisión); sin este parámetro el código va a la de FCM.
insert into dbo.ParametrosConfiguracion ("Path", "Key", "Value") values
    ('Configuracion/Matenimiento', 'HostingUrl', 'http://127.0.0.1:5080/file-server'),
    ('Configuracion/Matenimiento', 'UrlNotificaciones', 'http://127.0.0.1:14320/fcm/send')
on conflict do nothing;

-- ==== Distribución (007) ====
-- Tipos de documento de Distribución (los servicios los buscan por su TAG): pasos en orden y, en cada paso, la actividad del mismo nombre
-- que ejecuta su servicio ('' = ninguna). El vale, ya cargado, se acepta o se rechaza: CARGAR tiene las dos opciones y ACEPTAR termina.
do $do$
declare r record; tipo integer; act integer; i integer;
begin
    for r in select * from (values
        ('DISTRIBUTION_PEDIDOS', 'Pedido de preventa', array['APARTAR:Apartar:Apartado', 'APPLY:Cargar:Cargado'], array['APARTAR', 'APPLY']),
        ('DISTRIBUTION_VALES', 'Vale', array['APARTAR:Apartar:Apartado', 'CARGAR:Cargar:Cargado', 'ACEPTAR:Aceptar:Aceptado', 'RECHAZAR:Rechazar:Rechazado'],
            array['APARTAR', 'CARGAR', 'ACEPTAR', 'RECHAZAR']),
        ('DISTRIBUTION_VALES_PAGOS', 'Pago de vale', array['APPLY:Aplicar:Aplicado'], array['APPLY']),
        ('DISTRIBUTION_CONTEOS', 'Conteo de ruta', array['APPLY:Aplicar:Aplicado'], array['APPLY']),
        ('DISTRIBUTION_COBRANZA', 'Cobranza de reparto', array['APPLY:Aplicar:Aplicada'], array['']),
        ('CARGA_FISICA', 'Carga física', array['APPLY:Aplicar:Aplicada'], array['']),
        ('DISTRIBUTION_TRIPULACIONES', 'Tripulación', array['APPLY:Aplicar:Aplicada'], array[''])) v(codigo, nombre, pasos, actividades)
    loop
        if exists (select 1 from Documents.Tipos t where t."Codigo" = r.codigo) then
            continue;
        end if;
        tipo := Documents.TipoSemilla(r.codigo, r.nombre, r.pasos);
        for i in 1 .. array_length(r.actividades, 1) loop
            if r.actividades[i] <> '' then
                insert into Documents.Actividades ("IdTipoDocumento", "Tag", "Descripcion", "Orden") values (tipo, r.actividades[i], r.actividades[i], i)
                returning "IdActividad" into act;
                insert into Documents.WorkflowActividades values (tipo, i, act);
            end if;
        end loop;
        if r.codigo = 'DISTRIBUTION_VALES' then
            update Documents.Workflow set "NextStep" = 0 where "IdTipoDocumento" = tipo and "IdWorkflowStep" = 3;
            update Documents.Workflow set "HasOptions" = true where "IdTipoDocumento" = tipo and "IdWorkflowStep" = 2;
            insert into Documents.WorkflowOptions ("IdTipoDocumento", "IdWorkflowStep", "Tag", "OptionText", "NextStep")
            values (tipo, 2, 'ACEPTAR', 'Aceptar', 3), (tipo, 2, 'RECHAZAR', 'Rechazar', 4);
        end if;
    end loop;
end $do$;
-- == Fin de Distribución ==
-- ==== FensaLin y Lorlerel (018, 019) ====
-- Orígenes de los trabajos de la cola de las partes custom (ensamblados FensaLin.Custom y Lorlerel.Custom). Sólo
-- REESTRUCTURA_UPDATE, PURCHASING_COMPROBANTES_STATUS, CUSTOM_ELIMINA_FIRMAS y FACTURAS_KIOSKO vienen del código; los
-- demás trabajos se encolan ya con sus parámetros y el código no les da etiqueta.
insert into dbo.Ensamblados ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Ensamblado")
select v.codigo, 1, 1, v.nombre, v.ensamblado from (values ('FENSALIN_CUSTOM', 'FensaLin', 'FensaLin.Custom'),
    ('LORLEREL_CUSTOM', 'Lorlerel', 'Lorlerel.Custom')) v(codigo, nombre, ensamblado)
where not exists (select 1 from dbo.Ensamblados e where e."Ensamblado" = v.ensamblado);

insert into dbo.JobOrigenes ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdEnsamblado", "Clase", "MaxReintentos")
select j.codigo, 1, 1, j.nombre, (select e."IdEnsamblado" from dbo.Ensamblados e where e."Ensamblado" = j.ensamblado order by 1 limit 1), j.clase, 0
from (values
    ('REESTRUCTURA_UPDATE', 'Aplicación de reestructuras de rutas', 'FensaLin.Custom', 'FensaLin.Custom.Distribucion.JobActualizaReestructuraSistemas'),
    ('PURCHASING_COMPROBANTES_STATUS', 'Estatus de las facturas recibidas en Dorrivan', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobComprobantesComprasStatus'),
    ('CUSTOM_ELIMINA_FIRMAS', 'Eliminación de firmas de pedidos vencidas', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobEliminarFirmas'),
    ('FACTURAS_KIOSKO', 'Tickets facturados en el kiosko', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.Jobs.JobFacturasKiosko'),
    ('DORRIVAN_GENERAR_EMBOTELLADORA', 'Cuentas por cobrar de los pedidos de Dorrivan (embotelladora)', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobGenerarEmbotelladora'),
    ('DORRIVAN_GENERAR_REFRESQUERA', 'Cuentas por cobrar de los pedidos de Dorrivan (refresquera)', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobGenerarRefresquera'),
    ('DORRIVAN_GENERAR_PEDIDO', 'Cuentas por cobrar de pedidos de Dorrivan dados', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobGenerarPedido'),
    ('DORRIVAN_TIMBRAR_PEDIDO', 'Timbrado de pedidos anticipados de Dorrivan', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobTimbrarPedido'),
    ('DORRIVAN_TIMBRAR_NOTA', 'Timbrado de pedidos de preventa de Dorrivan', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobTimbrarNota'),
    ('DORRIVAN_COBRANZA_NOTAS', 'Cobranza de notas de crédito', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobGenerarCobranzaNotas'),
    ('DORRIVAN_RECIBIR_TRANSFERENCIAS', 'Recepción automática de transferencias', 'FensaLin.Custom', 'FensaLin.Custom.Dorrivan.JobRecibirTransferenciasAutomaticamente'),
    ('DISTRIBUTION_TRIPULACION_ADAM', 'Tripulaciones base desde el cuadro de ADAM', 'FensaLin.Custom', 'FensaLin.Custom.Distribucion.JobTripulacionADAM'),
    ('LORLEREL_POLIZA_COMPROBANTE', 'Comprobantes de pólizas al almacén digital', 'Lorlerel.Custom', 'Lorlerel.Custom.JobPolizaComprobante')
) j(codigo, nombre, ensamblado, clase)
on conflict do nothing;

-- Origen de las notificaciones de error del timbrado de pedidos de Dorrivan (JobGenerar, JobTimbar)
insert into dbo.MensajesOrigenes ("Codigo", "IdEmpresa", "IdSucursal", "Nombre", "Categoria")
values ('TIMB_PEDIDO_DORRIVAN', 1, 0, 'Timbrado de pedidos de Dorrivan', 'FensaLin') on conflict do nothing;

-- ==== Distribución (007): origen 36 de la cola ====
-- PedidoService.EncolarPedidosDispositivo encola los pedidos descargados de un dispositivo con el origen 36, fijo en el código;
-- JobPedidosDispositivo los guarda y aplica. Va al final, con los demás orígenes ya dados de alta: el que el orden de carga dejó
-- en el 36 (DORRIVAN_TIMBRAR_NOTA) pasa al siguiente número libre.
update dbo.JobOrigenes set "IdJobOrigen" = nextval(pg_get_serial_sequence('dbo.joborigenes', 'IdJobOrigen'))
where "IdJobOrigen" = 36 and "Codigo" <> 'DISTRIBUTION_PEDIDOS_DISPOSITIVO';
insert into dbo.JobOrigenes ("IdJobOrigen", "Codigo", "IdEmpresa", "IdSucursal", "Nombre", "IdEnsamblado", "Clase", "MaxReintentos") overriding system value
select 36, 'DISTRIBUTION_PEDIDOS_DISPOSITIVO', 1, 1, 'Pedidos descargados de los dispositivos', e."IdEnsamblado",
    'Miratix.Business.Distribucion.JobPedidosDispositivo', 0
from dbo.Ensamblados e where e."Ensamblado" = 'Miratix.Business.Distribucion'
order by e."IdEnsamblado" limit 1
on conflict do nothing;
