-- Empresas de ejemplo
insert into configuracion (id_empresa, razon_social) values (1, 'Chocolates del Sur S.A.');
insert into configuracion (id_empresa, razon_social) values (2, 'Fabrica Tres S.R.L.');
