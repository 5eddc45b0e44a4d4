insert into configuracion (id_empresa, razon_social) values (7, 'Empresa de prueba');
