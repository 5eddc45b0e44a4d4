// STAND-IN DE SQL SERVER (no es SQL Server): sirve a los tests y al ejemplo en máquinas sin SQL Server.
// Habla la parte de TDS que usa System.Data.SqlClient (PRELOGIN sin TLS, LOGIN7, lote SQL y RPC de
// sp_executesql) y pasa el SQL a una base SQLite en memoria.
// Uso: dotnet run --project stubs/sqlserver -- <puerto> <usuario> <clave> <base> <archivo.sql>...
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class servidor_sql
{
    static string[] var_args = [];
    static readonly SqliteConnection var_base_sqlite = new SqliteConnection("Data Source=:memory:");
    //SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] var_collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static void Main(string[] par_args)
    {
        var_args = par_args;
        var_base_sqlite.Open();
        // Each file after the fourth argument is run as a SQLite script into a memory-only
        // database, so schema and rows exist only while this process runs, unlike SQL Server,
        // which keeps its databases on disk.
        foreach (string var_archivo in par_args.Skip(4))
        {
            using SqliteCommand var_comando = var_base_sqlite.CreateCommand();
            var_comando.CommandText = File.ReadAllText(var_archivo);
            var_comando.ExecuteNonQuery();
        }

        TcpListener var_escucha = new TcpListener(IPAddress.Loopback, int.Parse(par_args[0]));
        var_escucha.Start();
        Console.WriteLine("Stand-in de SQL Server escuchando en 127.0.0.1," + par_args[0] + ", base " + par_args[3]);
        while (true)
        {
            //Cada conexión en su propio hilo, SqlClient las mantiene abiertas en el pool
            TcpClient var_cliente = var_escucha.AcceptTcpClient();
            new Thread(() => atiende(var_cliente)) { IsBackground = true }.Start();
        }
    }

    static void atiende(TcpClient par_cliente)
    {
        using NetworkStream var_red = par_cliente.GetStream();
        try
        {
            while (true)
            {
                //Lee paquetes hasta el bit de fin de mensaje
                MemoryStream var_mensaje = new MemoryStream();
                byte[] var_cabecera = new byte[8];
                do
                {
                    var_red.ReadExactly(var_cabecera);
                    byte[] var_datos = new byte[(var_cabecera[2] << 8 | var_cabecera[3]) - 8];
                    var_red.ReadExactly(var_datos);
                    var_mensaje.Write(var_datos);
                } while ((var_cabecera[1] & 1) == 0);

                byte[] var_d = var_mensaje.ToArray();
                MemoryStream var_respuesta = new MemoryStream();
                BinaryWriter var_w = new BinaryWriter(var_respuesta);
                if (var_cabecera[0] == 0x12)
                {
                    //PRELOGIN: VERSION y ENCRYPTION = NOT_SUP
                    var_w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                }
                else if (var_cabecera[0] == 0x10)
                {
                    login(var_d, var_w);
                }
                else if (var_cabecera[0] == 0x01 || var_cabecera[0] == 0x03)
                {
                    consulta(var_d, var_cabecera[0], var_w);
                }
                else
                {
                    continue;
                }

                envia(var_red, var_respuesta.ToArray());
            }
        }
        catch (Exception)
        {
            //El cliente cerró la conexión
        }
    }

    static void envia(NetworkStream par_red, byte[] par_datos)
    {
        //Respuesta tabular (0x04) en paquetes de 4096 bytes como máximo
        for (int var_i = 0; var_i == 0 || var_i < par_datos.Length; var_i += 4088)
        {
            int var_n = Math.Min(4088, par_datos.Length - var_i);
            byte var_fin = (byte)(var_i + var_n >= par_datos.Length ? 1 : 0);
            par_red.Write(new byte[] { 0x04, var_fin, (byte)((var_n + 8) >> 8), (byte)(var_n + 8), 0, 0, 1, 0 });
            par_red.Write(par_datos, var_i, var_n);
        }
    }

    static void login(byte[] par_d, BinaryWriter par_w)
    {
        //La clave viaja con cada byte con sus nibbles cruzados y luego XOR 0xA5, se deshace aquí
        string campo(int par_pos, bool par_es_clave)
        {
            int var_offset = BitConverter.ToUInt16(par_d, par_pos);
            int var_largo = BitConverter.ToUInt16(par_d, par_pos + 2) * 2;
            byte[] var_bytes = par_d.Skip(var_offset).Take(var_largo)
                .Select(x => par_es_clave ? (byte)(((x ^ 0xA5) << 4 | (x ^ 0xA5) >> 4) & 0xFF) : x).ToArray();
            return Encoding.Unicode.GetString(var_bytes);
        }

        string var_usuario = campo(40, false);
        // Only the single user and password given on the command line can log in, whereas SQL
        // Server checks its own logins.
        if (var_usuario != var_args[1] || campo(44, true) != var_args[2])
        {
            error(par_w, 18456, 14, "Login failed for user '" + var_usuario + "'.");
            return;
        }

        //ENVCHANGE de base de datos, collation y tamaño de paquete
        token(par_w, 0xE3, w => { w.Write((byte)1); b_varchar(w, var_args[3]); b_varchar(w, ""); });
        token(par_w, 0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(var_collation); w.Write((byte)0); });
        token(par_w, 0xE3, w => { w.Write((byte)4); b_varchar(w, "4096"); b_varchar(w, ""); });
        //LOGINACK con TDS 7.4
        token(par_w, 0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); b_varchar(w, "stand-in"); w.Write(new byte[] { 16, 0, 0, 0 }); });
        done(par_w, 0, 0);
    }

    static void consulta(byte[] par_d, byte par_tipo, BinaryWriter par_w)
    {
        try
        {
            //Salta ALL_HEADERS
            int var_p = BitConverter.ToInt32(par_d, 0);
            string var_sql;
            Dictionary<string, string?> var_parametros = new Dictionary<string, string?>();
            if (par_tipo == 0x01)
            {
                var_sql = Encoding.Unicode.GetString(par_d, var_p, par_d.Length - var_p);
            }
            else
            {
                //RPC: ProcID (0xFFFF + id) o nombre, luego OptionFlags
                int var_largo_nombre = BitConverter.ToUInt16(par_d, var_p);
                var_p += (var_largo_nombre == 0xFFFF ? 4 : 2 + var_largo_nombre * 2) + 2;
                List<string?> var_valores = new List<string?>();
                while (var_p < par_d.Length)
                {
                    //Nombre, StatusFlags y TYPE_INFO de nvarchar (tipo, largo máximo, collation)
                    string var_nombre = Encoding.Unicode.GetString(par_d, var_p + 1, par_d[var_p] * 2);
                    var_p += 1 + par_d[var_p] * 2 + 1;
                    if (par_d[var_p] != 0xE7 || BitConverter.ToUInt16(par_d, var_p + 1) == 0xFFFF)
                    {
                        throw new NotSupportedException("El stand-in solo recibe parametros nvarchar de hasta 4000 caracteres");
                    }

                    int var_largo = BitConverter.ToUInt16(par_d, var_p + 8);
                    var_p += 10;
                    string? var_valor = var_largo == 0xFFFF ? null : Encoding.Unicode.GetString(par_d, var_p, var_largo);
                    var_p += var_largo == 0xFFFF ? 0 : var_largo;
                    //Los dos primeros son la sentencia y la declaración de los parámetros
                    if (var_valores.Count >= 2)
                    {
                        var_parametros[var_nombre] = var_valor;
                    }
                    var_valores.Add(var_valor);
                }
                var_sql = var_valores[0] ?? "";
            }

            //Un "use <base>" al comienzo elige la base, la única es la del stand-in
            Match var_use = Regex.Match(var_sql, @"^\s*use\s+\[?(\w+)\]?\s*;?", RegexOptions.IgnoreCase);
            if (var_use.Success)
            {
                // Only one database exists here, the fourth argument; a use naming any other
                // database gets error 911, which SQL Server gives only for a database it really
                // lacks.
                if (!string.Equals(var_use.Groups[1].Value, var_args[3], StringComparison.OrdinalIgnoreCase))
                {
                    error(par_w, 911, 16, "Database '" + var_use.Groups[1].Value + "' does not exist.");
                    return;
                }
                var_sql = var_sql.Substring(var_use.Length);
            }

            lock (var_base_sqlite)
            {
                using SqliteCommand var_comando = var_base_sqlite.CreateCommand();
                // The text runs on SQLite, not T-SQL, so statements SQLite does not understand
                // fail here even where SQL Server would accept them.
                var_comando.CommandText = var_sql;
                foreach (KeyValuePair<string, string?> var_parametro in var_parametros)
                {
                    var_comando.Parameters.AddWithValue(var_parametro.Key, (object?)var_parametro.Value ?? DBNull.Value);
                }

                using SqliteDataReader var_lector = var_comando.ExecuteReader();
                long var_filas = var_lector.RecordsAffected;
                if (var_lector.FieldCount > 0)
                {
                    //COLMETADATA: todas las columnas nvarchar(4000)
                    par_w.Write((byte)0x81);
                    par_w.Write((ushort)var_lector.FieldCount);
                    for (int var_i = 0; var_i < var_lector.FieldCount; var_i++)
                    {
                        par_w.Write(0u);
                        par_w.Write((ushort)1);
                        par_w.Write((byte)0xE7);
                        par_w.Write((ushort)8000);
                        par_w.Write(var_collation);
                        b_varchar(par_w, var_lector.GetName(var_i));
                    }

                    for (var_filas = 0; var_lector.Read(); var_filas++)
                    {
                        par_w.Write((byte)0xD1);
                        for (int var_i = 0; var_i < var_lector.FieldCount; var_i++)
                        {
                            if (var_lector.IsDBNull(var_i))
                            {
                                par_w.Write((ushort)0xFFFF);
                                continue;
                            }
                            byte[] var_valor = Encoding.Unicode.GetBytes(Convert.ToString(var_lector.GetValue(var_i), CultureInfo.InvariantCulture) ?? "");
                            par_w.Write((ushort)var_valor.Length);
                            par_w.Write(var_valor);
                        }
                    }
                }
                done(par_w, 0x10, Math.Max(var_filas, 0));
            }
        }
        catch (Exception err)
        {
            // Any failure becomes error 50000 carrying the SQLite message, instead of the specific
            // error number SQL Server would report.
            error(par_w, 50000, 16, err.Message);
        }
    }

    static void error(BinaryWriter par_w, int par_numero, byte par_clase, string par_mensaje)
    {
        token(par_w, 0xAA, w =>
        {
            w.Write(par_numero);
            w.Write((byte)1);
            w.Write(par_clase);
            w.Write((ushort)par_mensaje.Length);
            w.Write(Encoding.Unicode.GetBytes(par_mensaje));
            b_varchar(w, "stand-in");
            b_varchar(w, "");
            w.Write(1);
        });
        done(par_w, 2, 0);
    }

    static void done(BinaryWriter par_w, ushort par_estado, long par_filas)
    {
        par_w.Write((byte)0xFD);
        par_w.Write(par_estado);
        par_w.Write((ushort)0xC1);
        par_w.Write(par_filas);
    }

    static void token(BinaryWriter par_w, byte par_tipo, Action<BinaryWriter> par_cuerpo)
    {
        //Token con largo USHORT delante del cuerpo
        MemoryStream var_cuerpo = new MemoryStream();
        par_cuerpo(new BinaryWriter(var_cuerpo));
        par_w.Write(par_tipo);
        par_w.Write((ushort)var_cuerpo.Length);
        par_w.Write(var_cuerpo.ToArray());
    }

    static void b_varchar(BinaryWriter par_w, string par_texto)
    {
        par_w.Write((byte)par_texto.Length);
        par_w.Write(Encoding.Unicode.GetBytes(par_texto));
    }
}
