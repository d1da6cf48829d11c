-- Filas mínimas para arrancar (se carga al final): usuario "system" (Server.Initialize inicia sesión con él),
-- una empresa, una sucursal y un usuario ordinario para entrar.
-- Contraseñas: se guardan como las deja CryptManager.Encrypt del kernel (AES-256-ECB, base64; sustituto de Chilkat).
--   system: el literal de Server.cs "<SYSTEM_USER_PASSWORD>"
--   admin:  12345678

insert into dbo.Empresas ("IdEmpresa", "Codigo", "Nombre", "NombreLargo") overriding system value
values (1, 'EMP01', 'Empresa Miratix', 'Empresa Miratix');

insert into dbo.Sucursales ("IdSucursal", "Codigo", "IdEmpresa", "Nombre", "NombreLargo") overriding system value
values (1, 'SUC01', 1, 'Matriz', 'Matriz');

insert into dbo.Personas ("IdPersona", "Codigo", "IdEmpresa", "IdSucursal", "Nombre") overriding system value
values (1, 'system', 1, 1, 'Sistema'),
       (2, 'admin', 1, 1, 'Administrador');

insert into dbo.Usuarios ("IdUsuario", "Codigo", "IdEmpresa", "IdSucursal", "IdPersona", "Password", "IsAdministrator") overriding system value
values (1, 'system', 1, 1, 1, 'S5I7IPxsi+hdBvW4xrlFJhU/wQP56r2LpX2maNEV+2I=', true),
       (2, 'admin', 1, 1, 2, 'FvO4IGSL217tnVEXOfXC3Q==', true);

insert into dbo.SucursalesUsuarios ("IdSucursal", "IdUsuario") values (1, 1), (1, 2);

-- Las identidades siguen después de las filas semilla
select setval(pg_get_serial_sequence('dbo.empresas', 'IdEmpresa'), (select max("IdEmpresa") from dbo.Empresas));
select setval(pg_get_serial_sequence('dbo.sucursales', 'IdSucursal'), (select max("IdSucursal") from dbo.Sucursales));
select setval(pg_get_serial_sequence('dbo.personas', 'IdPersona'), (select max("IdPersona") from dbo.Personas));
select setval(pg_get_serial_sequence('dbo.usuarios', 'IdUsuario'), (select max("IdUsuario") from dbo.Usuarios));
