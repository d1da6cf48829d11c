// Sustituye a SQL Server: escucha conexiones TDS en 127.0.0.1 y atiende cada una en su hilo
// (pre-login sin cifrado, login7, lotes SQL, RPC, transacciones y atención).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace SqlServer
{
    internal sealed class TdsServer
    {
        private readonly IPAddress _address;
        private readonly int _port;
        private readonly string _pg;

        public TdsServer(IPAddress address, int port, string pg)
        {
            _address = address;
            _port = port;
            _pg = pg;
        }

        public void Run()
        {
            var listener = new TcpListener(_address, _port);
            listener.Start();
            Console.WriteLine("Sustituto de SQL Server escuchando en {0}:{1}", _address, _port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new TdsSession(client, _pg);
                var thread = new Thread(session.Run) { IsBackground = true };
                thread.Start();
            }
        }
    }

    internal sealed class TdsSession
    {
        private const byte PacketBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
            PacketTransaction = 0x0E, PacketLogin7 = 0x10, PacketPreLogin = 0x12;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _pg;
        private PgBackend _backend;
        private int _packetSize = 4096;
        private byte _packetId;
        private int _loginPacketSize;

        public TdsSession(TcpClient client, string pg)
        {
            _client = client;
            _stream = client.GetStream();
            _pg = pg;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] payload = ReadMessage(out type, out status);
                    if (payload == null)
                        break;
                    if ((status & 0x02) != 0)
                        continue; // el cliente pidió ignorar este mensaje
                    var w = new TdsWriter();
                    if ((status & 0x08) != 0 && _backend != null)
                    {
                        // Conexión reutilizada del pool de SqlClient.
                        if ((status & 0x10) == 0)
                            _backend.Reset();
                        w.EnvChange(18, new byte[0], new byte[0]);
                    }
                    switch (type)
                    {
                        case PacketPreLogin: PreLogin(w); break;
                        case PacketLogin7: Login(payload, w); break;
                        case PacketBatch: Batch(payload, w); break;
                        case PacketRpc: Rpc(payload, w); break;
                        case PacketTransaction: Transaction(payload, w); break;
                        // The cancel is answered only after the reply to the message before it has
                        // been sent, because this thread handles one message at a time; a running
                        // statement is never interrupted, whereas a real TDS server stops the
                        // running request when it receives an attention.
                        case PacketAttention: w.Done(TdsWriter.TokenDone, TdsWriter.DoneAttn, 0, 0); break;
                        default:
                            WriteError(w, 50001, "Tipo de mensaje TDS no soportado por el sustituto: " + type);
                            w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                            break;
                    }
                    Send(w.ToArray());
                    if (type == PacketLogin7)
                    {
                        if (_backend == null)
                            break;
                        _packetSize = _loginPacketSize;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Sesión terminada por error: " + ex);
            }
            finally
            {
                if (_backend != null) _backend.Dispose();
                _client.Dispose();
            }
        }

        // ------------------------------------------------------------ paquetes

        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0; status = 0;
            var payload = new MemoryStream();
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExact(header, 8))
                    return null;
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[length - 8];
                if (!ReadExact(data, data.Length))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                payload.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return payload.ToArray();
            }
        }

        private bool ReadExact(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            int max = _packetSize - 8;
            int offset = 0;
            do
            {
                int len = Math.Min(max, payload.Length - offset);
                bool last = offset + len >= payload.Length;
                // Header bytes 4 and 5, which carry the session id in a real server's replies, and
                // the window byte 7 are left at zero.
                byte[] packet = new byte[len + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = ++_packetId;
                Buffer.BlockCopy(payload, offset, packet, 8, len);
                _stream.Write(packet, 0, packet.Length);
                offset += len;
            } while (offset < payload.Length);
        }

        // ------------------------------------------------------------ login

        private static void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (no soportado: sin TLS), INSTOPT, THREADID, MARS, fin.
            byte[][] options =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 }
            };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(options[i].Length >> 8)); w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] o in options)
                w.Bytes(o);
        }

        private void Login(byte[] payload, TdsWriter w)
        {
            // The login is accepted whatever user name and password it carries, since only the
            // packet size and the database fields are read; a real TDS server checks the
            // credentials and rejects a bad login with an error.
            var r = new TdsReader(payload, 8);
            int requested = r.Int();
            r.Position = 68;
            int dbOffset = r.UShort(), dbLength = r.UShort();
            string database = dbLength > 0 ? new TdsReader(payload, dbOffset).Unicode(dbLength) : "miratix";
            try
            {
                // Otra base pedida por nombre (Initial Catalog=X) es la base propia "<base>_x" si existe (la de ADAM,
                // por ejemplo); si no, la base del sustituto.
                var pg = new Npgsql.NpgsqlConnectionStringBuilder(_pg);
                string propia = pg.Database + "_" + SqlTranslator.LowerAscii(database);
                if (!string.Equals(database, pg.Database, StringComparison.OrdinalIgnoreCase)
                    && System.Text.RegularExpressions.Regex.IsMatch(propia, "^[a-z0-9_]+$") && PgBackend.DatabaseExists(_pg, propia))
                    pg.Database = propia;
                _backend = new PgBackend(pg.ConnectionString);
            }
            catch (Exception ex)
            {
                WriteError(w, 4060, "Cannot open database \"" + database + "\" requested by the login. " + ex.Message);
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                return;
            }
            int packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, database, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(2, "us_english", string.Empty);
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Done(TdsWriter.TokenDone, TdsWriter.DoneFinal, 0, 0);
            // El nuevo tamaño de paquete rige después de mandar esta respuesta.
            _loginPacketSize = packetSize;
        }

        // ------------------------------------------------------------ pedidos

        private void Batch(byte[] payload, TdsWriter w)
        {
            var r = new TdsReader(payload, 0);
            r.SkipAllHeaders();
            string sql = r.Unicode((payload.Length - r.Position) / 2);
            try
            {
                ExecResult result = _backend.Batch(sql);
                WriteResults(w, result, TdsWriter.TokenDone);
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneFinal, 0, 0);
            }
            catch (Exception ex)
            {
                WriteException(w, ex);
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
        }

        private void Rpc(byte[] payload, TdsWriter w)
        {
            var r = new TdsReader(payload, 0);
            r.SkipAllHeaders();
            while (!r.AtEnd)
            {
                string proc;
                ushort nameLength = r.UShort();
                if (nameLength == 0xFFFF)
                {
                    ushort procId = r.UShort();
                    // Of the numbered system procedures only id 10 runs; any other id, such as the
                    // prepare and execute procedures a real server accepts, ends in ExecuteRpc
                    // with error 2812.
                    proc = procId == 10 ? "sp_executesql" : "#" + procId;
                }
                else
                    proc = r.Unicode(nameLength);
                r.UShort(); // opciones
                var parameters = new List<TdsParam>();
                Exception readError = null;
                try
                {
                    while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80 && r.Peek() != 0xFE)
                    {
                        var p = new TdsParam { Name = r.BVarChar(), Status = r.Byte() };
                        p.Type = TdsTypeInfo.Read(r);
                        p.Value = p.Type.ReadValue(r);
                        parameters.Add(p);
                    }
                }
                catch (NotSupportedException ex)
                {
                    readError = ex;
                    r.Position = payload.Length;
                }
                bool more = !r.AtEnd;
                if (more) r.Byte(); // separador de lote de RPC

                if (readError != null)
                {
                    WriteException(w, readError);
                    w.Done(TdsWriter.TokenDoneProc, TdsWriter.DoneError, 0, 0);
                    break;
                }
                ExecuteRpc(proc, parameters, w, more);
            }
        }

        private void ExecuteRpc(string proc, List<TdsParam> parameters, TdsWriter w, bool more)
        {
            ushort final = more ? TdsWriter.DoneMore : TdsWriter.DoneFinal;
            var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                ExecResult result;
                List<TdsParam> values;
                if (string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = parameters.Count > 0 ? parameters[0].Value as string : null;
                    // The second sp_executesql argument, the parameter declaration list, is
                    // skipped. The remaining values are matched by name only and are never checked
                    // against that declaration, which a real server does.
                    values = parameters.Count > 2 ? parameters.GetRange(2, parameters.Count - 2) : new List<TdsParam>();
                    var byName = new Dictionary<string, TdsParam>(StringComparer.OrdinalIgnoreCase);
                    foreach (TdsParam p in values)
                        byName[p.BareName] = p;
                    result = _backend.Text(sql ?? string.Empty, byName);
                }
                else if (proc.StartsWith("#"))
                    throw new TdsError(2812, "Procedimiento de sistema no soportado por el sustituto: " + proc.Substring(1));
                else
                {
                    values = parameters;
                    result = _backend.Call(proc, parameters, outputs);
                }
                WriteResults(w, result, TdsWriter.TokenDoneInProc);
                // The return status is always 0, whereas a real server returns the value given by
                // the procedure's RETURN statement.
                w.ReturnStatus(0);
                for (int i = 0; i < parameters.Count; i++)
                {
                    TdsParam p = parameters[i];
                    if (!p.ByRef) continue;
                    object value;
                    if (!outputs.TryGetValue(p.BareName, out value))
                        value = p.Value;
                    TdsColumn type = TdsColumn.ForParam(p.Type);
                    if (type.Kind == TdsKind.Decimal && value is decimal d)
                    {
                        // Como SQL Server, que devuelve la salida con el tipo del procedimiento: no se
                        // recortan los decimales a la escala con que el cliente mandó la entrada.
                        type.Precision = 38;
                        type.Scale = (byte)Math.Max(type.Scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    }
                    w.ReturnValue(i, p.Name, type, value);
                }
                w.Done(TdsWriter.TokenDoneProc, final, 0, 0);
            }
            catch (Exception ex)
            {
                WriteException(w, ex);
                w.Done(TdsWriter.TokenDoneProc, (ushort)(final | TdsWriter.DoneError), 0, 0);
            }
        }

        private void Transaction(byte[] payload, TdsWriter w)
        {
            var r = new TdsReader(payload, 0);
            r.SkipAllHeaders();
            ushort request = r.UShort();
            try
            {
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT
                        {
                            byte isolation = r.Byte();
                            _backend.Begin(isolation);
                            w.EnvChange(8, _backend.TransactionDescriptor, new byte[0]);
                            break;
                        }
                    case 7: // TM_COMMIT_XACT
                    case 8: // TM_ROLLBACK_XACT
                        {
                            string name = r.BVarChar();
                            byte flags = r.Byte();
                            byte[] old = _backend.TransactionDescriptor;
                            bool wasOpen = _backend.InTransaction;
                            if (request == 7) _backend.Commit(); else _backend.Rollback(name);
                            if (wasOpen && !_backend.InTransaction)
                                w.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], old);
                            if ((flags & 0x01) != 0)
                            {
                                byte isolation = r.Byte();
                                r.BVarChar();
                                _backend.Begin(isolation);
                                w.EnvChange(8, _backend.TransactionDescriptor, new byte[0]);
                            }
                            break;
                        }
                    case 9: // TM_SAVE_XACT
                        _backend.Save(r.BVarChar());
                        break;
                    default:
                        // Requests other than begin, commit, rollback and save are answered with
                        // error 50001. This includes the distributed-transaction requests that a
                        // real server handles.
                        throw new TdsError(50001, "Pedido de transacción no soportado por el sustituto: " + request);
                }
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneFinal, 0, 0);
            }
            catch (Exception ex)
            {
                WriteException(w, ex);
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
        }

        // ------------------------------------------------------------ respuestas

        private static void WriteResults(TdsWriter w, ExecResult result, byte doneToken)
        {
            foreach (ResultSet set in result.Sets)
            {
                w.ColMetadata(set.Columns);
                foreach (object[] row in set.Rows)
                    w.Row(set.Columns, row);
                w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdSelect, set.Rows.Count);
            }
            if (result.Affected >= 0)
                w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0, result.Affected);
        }

        private static void WriteException(TdsWriter w, Exception ex)
        {
            if (ex is PostgresException pg)
                ex = PgBackend.Translate(pg);
            if (ex is TdsError te)
                WriteError(w, te.Number, te.Message);
            else
            {
                Console.Error.WriteLine("Error del sustituto: " + ex);
                WriteError(w, 50001, ex.Message);
            }
        }

        private static void WriteError(TdsWriter w, int number, string message)
        {
            // Every error goes out with severity 16 whatever its number, while a real server
            // reports each error with its own severity.
            w.Message(TdsWriter.TokenError, number, 16, message);
        }
    }
}
