/*
 * Calls each norvetro helper with fixed sample values and prints every result to the console. It
 * then writes the registry key HKCU\SOFTWARE\norvetro\chocolates, which holds the connection type,
 * both server addresses and the configuration database. Only after that does it read razon_social
 * for companies 1 and 2, passing the same system name, chocolates.
 */
using System;
using Microsoft.Win32;

namespace ejemplo
{
    //Programa de ejemplo: llama a cada función de norvetro y muestra el resultado
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("QR: " + norvetro.norvetro.genera_texto_par_qr("https://www.afip.gob.ar/fe/qr/", "1", "2020-10-13", "30000000007", "10", "1", "94", "12100", "DOL", "65", "80", "20000000001", "E", "70417054367476"));
            // The m suffix makes the amount a decimal literal, and 2 is the number of decimals to
            // keep.
            Console.WriteLine("Importe: " + norvetro.norvetro.ret_txt_cad_e_imp("Total: $ ", 1234567.891m, 2));
            Console.WriteLine("CUIT: " + norvetro.norvetro.Adiciona_guiones_cuit("20123456789"));
            Console.WriteLine("Fecha: " + norvetro.norvetro.Fecha_sola(new DateTime(2020, 10, 13)) + " / " + norvetro.norvetro.Fecha_sola_aaaa_MM_dd(new DateTime(2020, 10, 13)));
            Console.WriteLine("Fecha y hora actual: " + norvetro.norvetro.Fecha_Hora_Actual());
            Console.WriteLine("Ceros: " + norvetro.norvetro.Ceros(1234, 8));
            Console.WriteLine("En letras: " + norvetro.norvetro.numeros_a_letras("2521.50"));
            Console.WriteLine("Mes 10: " + norvetro.norvetro.mes(10));

            //Clave del sistema en el registro, como la deja el instalador de un sitio
            RegistryKey var_clave = Registry.CurrentUser.CreateSubKey("SOFTWARE\\norvetro\\chocolates");
            var_clave.SetValue("tipo_coneccion", "A");
            var_clave.SetValue("servidor_sql_local", "127.0.0.1,14330");
            var_clave.SetValue("servidor_sql_remoto", "127.0.0.1,14330");
            var_clave.SetValue("base_configuracion", "configuraciones");
            var_clave.Close();

            Console.WriteLine("Empresa 1: " + norvetro.norvetro.obtiene_configuracion_sistema("1", "chocolates", "razon_social"));
            Console.WriteLine("Empresa 2: " + norvetro.norvetro.obtiene_configuracion_sistema("2", "chocolates", "razon_social"));
        }
    }
}
