/*
 * Checks each public norvetro helper against fixed expected strings, one xUnit fact per helper,
 * including the inputs for which a helper gives an empty string. Tests that format numbers or
 * dates first set CurrentCulture to the invariant culture, so separators are fixed: comma for
 * thousands and point for decimals. The CUIT test also relies on the log file written beside the
 * entry assembly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace norvetro.tests
{
    //Un test por cada función de norvetro, con los caminos de error que el código controla
    public class trabajos_tests
    {
        [Fact]
        public void qr_codifica_el_json_del_comentario()
        {
            string var_url = norvetro.genera_texto_par_qr("https://www.afip.gob.ar/fe/qr/", "1", "2020-10-13", "30000000007", "10", "1", "94", "12100", "DOL", "65", "80", "20000000001", "E", "70417054367476");

            Assert.StartsWith("https://www.afip.gob.ar/fe/qr/?p=", var_url);
            // Decodes everything after ?p= from base64 as UTF-8, so the URL must carry exactly the
            // base64 JSON after that marker.
            string var_json = Encoding.UTF8.GetString(Convert.FromBase64String(var_url.Substring(var_url.IndexOf("?p=") + 3)));
            Assert.Equal("{\"ver\":1,\"fecha\":\"2020-10-13\",\"cuit\":30000000007,\"ptoVta\":10,\"tipoCmp\":1,\"nroCmp\":94,\"importe\":12100,\"moneda\":\"DOL\",\"ctz\":65,\"tipoDocRec\":80,\"nroDocRec\":20000000001,\"tipoCodAut\":\"E\",\"codAut\":70417054367476}", var_json);
        }

        [Fact]
        public void texto_con_importe_con_y_sin_decimales()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("Total: 1,234,567.89", norvetro.ret_txt_cad_e_imp("Total: ", 1234567.891m, 2));
            // Zero decimals rounds 1234567.891 to 1,234,568, while two decimals round it to
            // 1,234,567.89.
            Assert.Equal("Total: 1,234,568", norvetro.ret_txt_cad_e_imp("Total: ", 1234567.891m, 0));
        }

        [Fact]
        public void cuit_con_guiones_y_sus_errores()
        {
            Assert.Equal("20-12345678-9", norvetro.Adiciona_guiones_cuit("20123456789"));
            // Ten digits and eleven zeros both give an empty string rather than an exception.
            Assert.Equal("", norvetro.Adiciona_guiones_cuit("2012345678"));
            Assert.Equal("", norvetro.Adiciona_guiones_cuit("00000000000"));

            //El texto no numérico deja una línea en el log, junto al programa que corre
            string var_log = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location).Trim() + "\\norvetro_log.txt";
            // Counts the lines before the call. The log need not exist yet, but it must exist
            // afterwards or ReadAllLines throws.
            int var_lineas = File.Exists(var_log) ? File.ReadAllLines(var_log).Length : 0;
            Assert.Equal("", norvetro.Adiciona_guiones_cuit("20-12345678-9"));
            Assert.True(File.ReadAllLines(var_log).Length > var_lineas);
        }

        [Fact]
        public void fechas_como_texto()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            DateTime var_fecha = new DateTime(2020, 10, 13, 15, 30, 45);
            Assert.Equal("13/10/2020", norvetro.Fecha_sola(var_fecha));
            Assert.Equal("2020-10-13", norvetro.Fecha_sola_aaaa_MM_dd(var_fecha));
            // The current clock cannot be predicted, so only the dd/MM/yyyy HH:mm:ss shape is
            // checked.
            Assert.Matches(new Regex(@"^\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}$"), norvetro.Fecha_Hora_Actual());
        }

        [Fact]
        public void ceros_a_la_izquierda()
        {
            Assert.Equal("00001234", norvetro.Ceros(1234, 8));
            // A number wider than the requested width comes back whole, not cut down to four
            // digits.
            Assert.Equal("123456", norvetro.Ceros(123456, 4));
        }

        [Fact]
        public void importe_en_letras()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("DOCE CON 99/100", norvetro.numeros_a_letras("12.99"));
            Assert.Equal("DIECISIETE", norvetro.numeros_a_letras("17"));
            Assert.Equal("VEINTICINCO", norvetro.numeros_a_letras("25"));
            Assert.Equal("DOSCIENTOS CINCUENTA MIL TRESCIENTOS", norvetro.numeros_a_letras("250300"));
            Assert.Equal("DOS MILLONES QUINIENTOS MIL", norvetro.numeros_a_letras("2500000"));
            Assert.Equal("TRES MILLONES", norvetro.numeros_a_letras("3000000"));
            // VEINTIUNO shortens to VEINTIUN before MIL and MILLONES.
            Assert.Equal("VEINTIUN MIL", norvetro.numeros_a_letras("21000"));
            Assert.Equal("VEINTIUN MILLONES", norvetro.numeros_a_letras("21000000"));
            Assert.Equal("", norvetro.numeros_a_letras("doce"));
        }

        [Fact]
        public void nombre_del_mes()
        {
            Assert.Equal("octubre", norvetro.mes(10));
            // A month outside 1 to 12 gives an empty string.
            Assert.Equal("", norvetro.mes(13));
        }
    }
}
