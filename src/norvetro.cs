using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Web;
using System.Data;
 
namespace norvetro
{
    public static class norvetro
    {
        #region FUNCIONES PARA QR EN FACTURACIÓN

        public static string ret_txt_cad_e_imp(string par_texto, decimal par_valor, int par_cant_decimales)
        {
            //Función que devuelve el texto + el valor en formato cadencia e importe
            try
            {
                string var_format_decimales = "";
                if (par_cant_decimales > 0)
                {
                    var_format_decimales = "." + replicate("0", par_cant_decimales);
                }

                // The group and decimal separators come from the current thread culture. With
                // par_cant_decimales = 2 the pattern is "#,##0.00". With 0 or a negative count
                // there are no decimals.
                return par_texto + par_valor.ToString("#,##0" + var_format_decimales);
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }
        
        public static string genera_texto_par_qr(string par_url, string par_version, string par_fecha_comprobante_aaaa_MM_dd, string par_cuit_emisor_sin_guiones, string par_punto_venta, string par_tipo_comprobante, string par_nro_comprobante, string par_importe_total_comp, string par_moneda, string par_cotizacion, string par_tipo_doc_contribuyente, string par_nro_doc_contribuyente, string par_tipo_autorizacion, string par_codigo_autorizacion)
        {
            try
            {
                // The order of these keys is fixed, and the concatenation below uses them by
                // index. Numeric fields go in without quotes, so the caller must pass text that is
                // already a valid JSON number, for example "12100" or "65", not "12.100,00". Only
                // fecha, moneda and tipoCodAut get wrapped in quotes.
                string[] partes = new string[] { "\"ver\":", "\"fecha\":", "\"cuit\":", "\"ptoVta\":", "\"tipoCmp\":", "\"nroCmp\":", "\"importe\":", "\"moneda\":", "\"ctz\":", "\"tipoDocRec\":", "\"nroDocRec\":", "\"tipoCodAut\":", "\"codAut\":" };

                /*
                par_fecha_comprobante_aaaa_MM_dd = fecha del formato aaaa-MM-dd
                par_cuit_emisor_sin_guiones = cuit del emisor es decir de la empresa que emite el comprobante
                par_punto_venta = punto de venta, por ejemplo 01, 05 que es un número entero de 4 dígitos sin ceros a la izquierda
                par_tipo_comprobante = puede ser 201, 1 es factura, 201 es factura B, y así sigue.
                par_nro_comprobante = puede ser 1, 2, 3, es decir el número de factura generado por un algún sistema.
                par_importe_total_comp = decimal con dos decimales del comprobante, por ejemplo 12.99
                par_moneda = por ejemplo PES o DOL
                par_cotizacion = 1.0000
                par_tipo_doc_contribuyente = Tipo de docuemto del receptor. 99 consumidor final 80 para CUIT 96 Para DNI
                par_nro_doc_contribuyente = CUIT, CUIL, CDI o DNI del receptor. 0 es para consumidor final
                par_tipo_autorizacion = “E” Tipo de código de autorización: “E” para CAE
                par_codigo_autorizacion = Código de autorización CAE 12344568777778

                Ejemplo de como se arma el string sin codificar
                {"ver":1,"fecha":"2020-10-13","cuit":30000000007,"ptoVta":10,"tipoCmp":1,"nroCmp":94,"importe":12100,"moneda":"DOL","ctz":65,"tipoDocRec":80,"nroDocRec":20000000001,"tipoCodAut":"E","codAut":70417054367476}            
                */

                string var_armado_qr = "{" +
                                        partes[0] + par_version.Trim() + "," +
                                        partes[1] + "\"" + par_fecha_comprobante_aaaa_MM_dd.Trim() + "\"," +
                                        partes[2] + par_cuit_emisor_sin_guiones.Trim() + "," +
                                        partes[3] + par_punto_venta.Trim() + "," +
                                        partes[4] + par_tipo_comprobante.Trim() + "," +
                                        partes[5] + par_nro_comprobante.Trim() + "," +
                                        partes[6] + par_importe_total_comp.Trim() + "," +
                                        partes[7] + "\"" + par_moneda.Trim() + "\"," +
                                        partes[8] + par_cotizacion.Trim() + "," +
                                        partes[9] + par_tipo_doc_contribuyente.Trim() + "," +
                                        partes[10] + par_nro_doc_contribuyente.Trim() + "," +
                                        partes[11] + "\"" + par_tipo_autorizacion.Trim() + "\"," +
                                        partes[12] + par_codigo_autorizacion.Trim() +
                                        "}";

                // The JSON is encoded as UTF-8 bytes and then Base64, and the result is appended
                // after "?p=". Any change to the field order, the quoting or the spacing changes
                // the encoded string, so the link no longer matches the expected payload.
                string var_url_qr = par_url.Trim() + "?p=" + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(var_armado_qr));
                /*
                par_url es por ejemplo:
                https://www.afip.gob.ar/fe/qr/
                A la URL se le agrega ?p= y el dato enviado como parámetro codificado en base 64 (codificación utf-8)
                */

                return var_url_qr;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }

        #endregion

        //Funciones varias
        public static string Adiciona_guiones_cuit(string par_nro_cuit)
        {
            //Adiciona guiones al CUIT recibido, formato XX-XXXXXXXX-X.
            try
            {
                // ToInt64 rejects non-numeric text, and that is logged and returns "". An all-zero
                // tax ID also returns "" before the length check.
                if (System.Convert.ToInt64(par_nro_cuit) == 0)
                {
                    return "";
                }

                string var_nro_cuit = par_nro_cuit.Trim();
                if (var_nro_cuit.Length != 11) {
                    return "";
                }

                // The 11 digits are split 2, 8 and 1. For example, "20123456789" becomes
                // "20-12345678-9".
                string var_nro_cuit_completo = var_nro_cuit.Substring(0, 2) + "-" + var_nro_cuit.Substring(2, 8) + "-" + var_nro_cuit.Substring(10, 1);

                return var_nro_cuit_completo;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }
      
        public static string Fecha_Hora_Actual()
        {
            try
            {
                // This uses the local machine time, not UTC.
                DateTime var_time = System.DateTime.Now;
                return var_time.ToString("dd/MM/yyyy HH:mm:ss");
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }

        public static string Fecha_sola(DateTime par_fecha_hora)
        {
            try
            {
                return par_fecha_hora.ToString("dd/MM/yyyy");
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }

        public static string Fecha_sola_aaaa_MM_dd(DateTime par_fecha_hora)
        {
            try
            {
                return par_fecha_hora.ToString("yyyy-MM-dd");
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }
        
        public static string Ceros(int var_nro, int var_cant_ceros)
        {
            /*función que devuelve un texto como resultado de ceros + texto recibido
             ejemplo: Ceros(1234, 8) devuelve 00001234
             */
            try
            {
                // The pad length is the width minus the digit count. For example, Ceros(1234, 8)
                // gives 8 - 4 = 4 zeros, which yields "00001234". A minus sign counts toward the
                // length. If the number is already wider than the width, the count is negative,
                // replicate returns "", and the number comes back unpadded.
                return (replicate("0", var_cant_ceros - var_nro.ToString().Trim().Length)).ToString().Trim() + var_nro.ToString().Trim();
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }

        private static string replicate(string var_cadena, int var_cant)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // StringBuilder.Insert repeats the text var_cant times. A count of 0 gives "", and
                // a negative count throws, which the catch turns into "".
                return sb.Insert(0, var_cadena, var_cant).ToString();
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }      

        public static string numeros_a_letras(string numero)
        {
            string var_retorno;
            string var_decimales = "";
          
            try
            {
                //Separa el número en entero y decimal, el decimal pasa a una variable
                double var_numero = System.Convert.ToDouble(numero);
                long var_int_numero = System.Convert.ToInt64(Math.Truncate(var_numero));
                // The fraction is turned into hundredths. For "12.99", 0.99 times 100 gives about
                // 99.00000000000002, which rounds to 99 and produces " CON 99/100". Because the
                // value is a double, the result is rounded to an int, not truncated. For a
                // negative input the fraction is negative, so the check below drops it.
                int var_decimal_numero = System.Convert.ToInt32(Math.Round((var_numero - var_int_numero) * 100, 2));

                if (var_decimal_numero>0)
                {
                    var_decimales = " CON " + var_decimal_numero.ToString().Trim() + "/100";
                }

                // Only the integer part is spelled out, and the cents are appended as a digit
                // fraction. For example, "1500.5" becomes "MIL QUINIENTOS CON 50/100".
                var_retorno = toText(var_int_numero) + var_decimales;

                return var_retorno;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }            
        }

        static string toText(double value)
        {
            try
            {
                bool Negative = false;
                if (value < 0)
                {
                    Negative = true;
                    value = value * -1;
                }

                string Num2Text = "";
                value = Math.Truncate(value);
                // The branches are checked in ascending order, and each later range relies on the
                // earlier exact matches having been tested first. Values from 16 to 19 and from 21
                // to 29 are glued onto a prefix, so 17 becomes "DIECISIETE" and 21 becomes
                // "VEINTIUNO".
                if (value == 0) Num2Text = "CERO";
                else if (value == 1) Num2Text = "UNO";
                else if (value == 2) Num2Text = "DOS";
                else if (value == 3) Num2Text = "TRES";
                else if (value == 4) Num2Text = "CUATRO";
                else if (value == 5) Num2Text = "CINCO";
                else if (value == 6) Num2Text = "SEIS";
                else if (value == 7) Num2Text = "SIETE";
                else if (value == 8) Num2Text = "OCHO";
                else if (value == 9) Num2Text = "NUEVE";
                else if (value == 10) Num2Text = "DIEZ";
                else if (value == 11) Num2Text = "ONCE";
                else if (value == 12) Num2Text = "DOCE";
                else if (value == 13) Num2Text = "TRECE";
                else if (value == 14) Num2Text = "CATORCE";
                else if (value == 15) Num2Text = "QUINCE";
                else if (value < 20) Num2Text = "DIECI" + toText(value - 10);
                else if (value == 20) Num2Text = "VEINTE";
                else if (value < 30) Num2Text = "VEINTI" + toText(value - 20);
                else if (value == 30) Num2Text = "TREINTA";
                else if (value == 40) Num2Text = "CUARENTA";
                else if (value == 50) Num2Text = "CINCUENTA";
                else if (value == 60) Num2Text = "SESENTA";
                else if (value == 70) Num2Text = "SETENTA";
                else if (value == 80) Num2Text = "OCHENTA";
                else if (value == 90) Num2Text = "NOVENTA";
                else if (value < 100) Num2Text = toText(Math.Truncate(value / 10) * 10) + " Y " + toText(value % 10);
                else if (value == 100) Num2Text = "CIEN";
                else if (value < 200) Num2Text = "CIENTO " + toText(value - 100);
                else if ((value == 200) || (value == 300) || (value == 400) || (value == 600) || (value == 800))
                    Num2Text = toText(Math.Truncate(value / 100)) + "CIENTOS";
                else if (value == 500) Num2Text = "QUINIENTOS";
                else if (value == 700) Num2Text = "SETECIENTOS";
                else if (value == 900) Num2Text = "NOVECIENTOS";
                else if (value < 1000) Num2Text = toText(Math.Truncate(value / 100) * 100) + " " + toText(value % 100);
                else if (value == 1000) Num2Text = "MIL";
                else if (value < 2000) Num2Text = "MIL " + toText(value % 1000);
                else if (value < 1000000)
                {
                    // From 2000 to 999999 the thousands are spelled recursively. For example,
                    // 250300 becomes "DOSCIENTOS CINCUENTA MIL TRESCIENTOS", and a zero remainder
                    // adds nothing. A quotient ending in one loses its last O: 21000 becomes
                    // "VEINTIUN MIL".
                    Num2Text = (toText(Math.Truncate(value / 1000)) + " MIL").Replace("UNO MIL", "UN MIL");
                    if ((value % 1000) > 0) Num2Text = Num2Text + " " + toText(value % 1000);
                }
                else if (value == 1000000) Num2Text = "UN MILLON";
                else if (value < 2000000) Num2Text = "UN MILLON " + toText(value % 1000000);
                else if (value < 1000000000000)
                {
                    // For values of two million and above, the quotient is written before "
                    // MILLONES" and the remainder is appended when it is not zero. For example,
                    // 3000000 gives "TRES MILLONES", and 21000000 "VEINTIUN MILLONES".
                    Num2Text = (toText(Math.Truncate(value / 1000000)) + " MILLONES").Replace("UNO MILLONES", "UN MILLONES");
                    if ((value - Math.Truncate(value / 1000000) * 1000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000) * 1000000);
                }
                else if (value == 1000000000000) Num2Text = "UN BILLON";
                else if (value < 2000000000000) Num2Text = "UN BILLON " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);
                else
                {
                    Num2Text = toText(Math.Truncate(value / 1000000000000)) + " BILLONES";
                    if ((value - Math.Truncate(value / 1000000000000) * 1000000000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);
                }

                // The sign is stripped at the start and added back here, in lowercase, ahead of
                // the uppercase words.
                if (Negative) return "menos " + Num2Text;

                return  Num2Text;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }
    
        public static string mes (int par_mes_numero)
        {
            //Devuelve el nombre del mes a partir de su número
            try
            {
                if (par_mes_numero == 1)
                {
                    return "enero";
                }

                if (par_mes_numero == 2)
                {
                    return "febrero";
                }

                if (par_mes_numero == 3)
                {
                    return "marzo";
                }

                if (par_mes_numero == 4)
                {
                    return "abril";
                }

                if (par_mes_numero == 5)
                {
                    return "mayo";
                }

                if (par_mes_numero == 6)
                {
                    return "junio";
                }

                if (par_mes_numero == 7)
                {
                    return "julio";
                }

                if (par_mes_numero == 8)
                {
                    return "agosto";
                }

                if (par_mes_numero == 9)
                {
                    return "septiembre";
                }
                if (par_mes_numero == 10)
                {
                    return "octubre";
                }
                
                if (par_mes_numero == 11)
                {
                    return "noviembre";
                }

                if (par_mes_numero == 12)
                {
                    return "diciembre";
                }

                // Any number outside 1 to 12 returns "".
                return "";
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
        }

        #region CONFIGURACION DE SISTEMA

        public static Object obtiene_configuracion_sistema(string par_id_empresa, string par_reg_clave_nombre_sistema, string par_nombre_campo_consultar)
        {
            /*
            par_reg_clave_nombre_sistema = Ej.: chocolates o fabrica3
            par_id_empresa = Id. de la empresa (campo id_empresa en la tabla configuracion)
            par_nombre_campo_consultar = Nombre de un campo existente en la tabla configuracion

            Función que devuelve el valor de un campo especificado en el campo del registro clave especificada para una empresa específica.
            */

            string var_base_datos_configuracion = obtiene_base_datos_configuracion(par_reg_clave_nombre_sistema);
            // An empty name here means the connection type is unknown, or in mode A neither server
            // answered.
            if (var_base_datos_configuracion.Trim() == string.Empty)
            {
                escribe_log("No se pudo obtener la base de datos de configuracion");
                return null;
            }

            SqlConnection var_coneccion_sql = abre_sql(var_base_datos_configuracion);
            if (var_coneccion_sql == null)
            {
                return null;
            }

            // The server connection is opened without a database, so the database name read from
            // the registry is prepended with "use". Only id_empresa travels as a parameter.
            string var_sql = "use " + lee_registro(par_reg_clave_nombre_sistema, "base_configuracion").ToString().Trim() + " select configuracion.* from configuracion where configuracion.id_empresa = @id_empresa";

            DataTable var_tabla_base_datos_activa = consulta_a_datatable(var_coneccion_sql, var_sql, new SqlParameter("@id_empresa", par_id_empresa.Trim()));

            // The connection is closed before the result is inspected, because the DataTable is
            // already fully loaded.
            var_coneccion_sql.Close();

            // A null table means the query failed, and that failure is logged inside
            // consulta_a_datatable.
            if (var_tabla_base_datos_activa == null)
            {
                return null;
            }

            // A missing company returns "" rather than null, so callers can tell "no row" apart
            // from a failure to connect or query.
            if (var_tabla_base_datos_activa.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                // Only the first row is read. The column name must exist in configuracion,
                // otherwise the DataRow indexer throws to the caller, because this method has no
                // catch.
                Object var_retorno = var_tabla_base_datos_activa.Rows[0][par_nombre_campo_consultar];

                return var_retorno;
            }
        }

        private static string obtiene_base_datos_configuracion(string par_reg_clave_nombre_sistema)
        {
            /*
            Devuelve la base de datos de configuração a partir de los datos obtenidos
            en el registro de donde este programa arranca, por ejemplo

            Computer\HKEY_CURRENT_USER\SOFTWARE\norvetro\chocolates
            
            El tipo de conexión puede ser: 
            A = automatico, W = wan (internet), L = local (red local).
             
            Servidor sql: puede ser de la red local o de internet
            */

            string var_servidor_sql_seleccionado = "";
            //Obtiene del registro local el nombre del servidor sql a usar
            string var_tipo_coneccion = lee_registro(par_reg_clave_nombre_sistema, "tipo_coneccion").ToString().ToUpper().Trim();

            // "A" probes the servers, "L" and "W" read a fixed server, and any other value falls
            // through and returns "".
            if (var_tipo_coneccion == "A")
            {
                var_servidor_sql_seleccionado = auto_selecciona_servidor(par_reg_clave_nombre_sistema);
                return var_servidor_sql_seleccionado;
            }

            if (var_tipo_coneccion == "L")
            {
                var_servidor_sql_seleccionado = lee_registro(par_reg_clave_nombre_sistema, "servidor_sql_local").ToString().Trim();
            }

            if (var_tipo_coneccion == "W")
            {
                var_servidor_sql_seleccionado = lee_registro(par_reg_clave_nombre_sistema, "servidor_sql_remoto").ToString().Trim();
            }

            return var_servidor_sql_seleccionado;
        }

        private static SqlConnection abre_sql(string par_servidor_sql = "")
        {
            string var_string_coneccion = "Server=" + par_servidor_sql.Trim() +
                   ";User Id=" + lee_recursos("usuario_sql") +
                   ";Password=" + lee_recursos("key_sql") + ";";

            SqlConnection var_coneccion_sql = new SqlConnection(var_string_coneccion);

            try
            {
                var_coneccion_sql.Open();
                return var_coneccion_sql;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return null;
            }
        }
        
        private static DataTable consulta_a_datatable(SqlConnection par_coneccion_sql, string par_consulta, params SqlParameter[] par_parametros)
        {
            try
            {
                //Convierte en datatable el resultado de una consulta y devuelve el mismo
                DataTable var_tabla = new DataTable();

                SqlCommand var_comando = new SqlCommand(par_consulta, par_coneccion_sql);
                //Aumenta el tiempo máximo de espera en los comandos
                var_comando.CommandTimeout = 99999;

                if (par_parametros != null)
                {
                    var_comando.Parameters.AddRange(par_parametros);
                }

                SqlDataReader var_resultado_consulta = var_comando.ExecuteReader();

                var_tabla.Load(var_resultado_consulta);

                //permitir escribir en la columna

                foreach (DataColumn var_dc in var_tabla.Columns)
                {
                    // Loaded columns can come back read-only, so this lets callers edit the
                    // returned rows. DateTime columns also accept DBNull.
                    var_dc.ReadOnly = false;

                    if (var_dc.DataType == typeof(DateTime))
                    {
                        var_dc.AllowDBNull = true;
                    }
                }

                return var_tabla;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return null;
            }
        }

        private static string lee_recursos(string par_key)
        {
            //Devuelve el valor de un key desde el archivo de recursos
            string var_ejecutable = Assembly.GetExecutingAssembly().GetName().Name;
            string var_valor_retorno = "";
            try
            {
                // The resource base name is built from the assembly name, so it resolves only
                // while the assembly is named norvetro, to match the "norvetro.data" resource.
                ResourceManager var_resource = new ResourceManager(var_ejecutable.Trim() + ".data", Assembly.GetExecutingAssembly());
                var_valor_retorno = var_resource.GetString(par_key);
                
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                var_valor_retorno = "";
            }

            return var_valor_retorno;
        }

        private static string lee_registro(string par_reg_clave_nombre_sistema, string par_key)
        {
            // LEE UN VALOR DE LA CLAVE DEL SISTEMA EN EL REGISTRO DEL WINDOWS
            string var_valor_retorno = "";

            try
            {
                // A missing subkey gives null, and in that case this method returns "".
                RegistryKey var_clave_sistema = Registry.CurrentUser.OpenSubKey("SOFTWARE\\norvetro\\" + par_reg_clave_nombre_sistema.Trim());

                if ((var_clave_sistema != null))
                {
                    // A missing value returns the default "" instead of null, so the callers'
                    // ToString() calls receive a string.
                    var_valor_retorno = var_clave_sistema.GetValue(par_key, "", RegistryValueOptions.None).ToString().Trim();
                }

                return var_valor_retorno;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return "";
            }
            
        }

        private static string auto_selecciona_servidor(string par_reg_clave_nombre_sistema)
        {
            //Si el tipo_coneccion es automático, usa el servidor local si responde, si no, el remoto

            //Primero testea la conexion local
            string var_servidor_local = lee_registro(par_reg_clave_nombre_sistema, "servidor_sql_local").ToString().Trim();
            // The local server is tried first and the remote server only if the local one fails.
            // Each failed probe writes its own log line.
            if (testea_servidor_sql(var_servidor_local) == true)
            {
                return var_servidor_local;
            }
            else
            {
                //Segundo testea la conexion wan
                string var_servidor_wan = lee_registro(par_reg_clave_nombre_sistema, "servidor_sql_remoto").ToString().Trim();
                if (testea_servidor_sql(var_servidor_wan) == true)
                {
                    return var_servidor_wan;
                }
                else
                    //No hay servidor disponible ni en la red local ni en remoto
                    return "";
            }
        }
        
        private static bool testea_servidor_sql(string par_servidor)
        {
            //Verificar si hay conexión con el servidor para una conexión 
            string var_string_coneccion = "Server=" + par_servidor.Trim() +
                   ";User Id=" + lee_recursos("usuario_sql") +
                   ";Password=" + lee_recursos("key_sql") + ";";

            SqlConnection var_coneccion_sql = new SqlConnection(var_string_coneccion);

            try
            {
                var_coneccion_sql.Open();
                var_coneccion_sql.Close();

                return true;
            }
            catch (Exception err)
            {
                escribe_log(err.Message);
                return false;
            }
        }
        #endregion

        private static void escribe_log(string par_mensaje)
        {

            string var_path_log = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location).Trim() + "\\norvetro_log.txt";

            // This method has no catch of its own, so a failure to write the log file propagates
            // out of the caller's catch block. The file sits next to the entry assembly.
            File.AppendAllText(var_path_log, DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " - " + par_mensaje.Trim() + " " + Environment.NewLine);
        }
    }
}
