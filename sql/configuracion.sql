-- Tabla de configuración de cada empresa, leída por obtiene_configuracion_sistema
create table configuracion (
    id_empresa int not null primary key,
    razon_social nvarchar(100) null
);
