// Stand-in for Microsoft SQL Server, not the real server: it speaks the part of the TDS protocol
// that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQLBatch, and RPC calls
// of sp_executesql) and runs each batch on SQLite through Session.
//   dotnet run --project stubs/SqlServer -- PORT FILE.sql...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        const int PacketSize = 4096;
        const string ServerName = "SqlServerStandIn";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // Holds the shared in-memory database open while the server runs.
        readonly Session loader = new Session();

        public static void Main(string[] args)
        {
            int port = new TdsServer(args.Skip(1).ToArray()).Start(int.Parse(args[0]));
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs each .sql file, the schema first, as a batch.</summary>
        public TdsServer(params string[] files)
        {
            foreach (string file in files)
                loader.Execute(File.ReadAllText(file), new Dictionary<string, object>());
        }

        /// <summary>Listens on 127.0.0.1:port (0 for a free port) and returns the port.</summary>
        public int Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var session = new Session())
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] message = Receive(stream, out byte type);
                        var reply = new BinaryWriter(new MemoryStream());
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: VERSION and ENCRYPTION (not supported)
                                reply.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                                break;
                            case 0x10: // LOGIN7: collation, LOGINACK, DONE
                                // The login is accepted without any check of the user name or
                                // password, unlike SQL Server, which rejects bad credentials.
                                reply.Write((byte)0xE3);
                                reply.Write((ushort)8);
                                reply.Write(new byte[] { 0x07, 0x05 });
                                reply.Write(Collation);
                                reply.Write((byte)0x00);
                                reply.Write((byte)0xAD);
                                reply.Write((ushort)(10 + 2 * ServerName.Length));
                                reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                                WriteBVarChar(reply, ServerName);
                                reply.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                                WriteDone(reply, 0, 0, 0);
                                break;
                            case 0x01: // SQLBatch
                            case 0x03: // RPC
                                WriteResult(reply, session, message, type == 0x03);
                                break;
                        }
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException) // the client closed the connection
                {
                }
            }
        }

        // A message may span packets; the last one has bit 0x01 of its status set.
        static byte[] Receive(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static void Send(Stream stream, byte[] message)
        {
            byte id = 1;
            for (int at = 0; ; at += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, message.Length - at);
                bool last = at + length == message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
                stream.Write(message, at, length);
                if (last)
                    return;
            }
        }

        static void WriteResult(BinaryWriter reply, Session session, byte[] message, bool rpc)
        {
            Result result;
            try
            {
                var request = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                request.ReadBytes(request.ReadInt32() - 4); // ALL_HEADERS
                var parameters = new Dictionary<string, object>();
                string sql;
                if (rpc)
                {
                    // The procedure id is skipped unread, so every RPC is handled as
                    // sp_executesql, whereas SQL Server runs whichever procedure the call names.
                    request.ReadBytes(6); // FF FF, the id of sp_executesql, option flags
                    sql = (string)ReadParameter(request, out _);
                    ReadParameter(request, out _); // the declarations
                    while (request.BaseStream.Position < message.Length)
                    {
                        object value = ReadParameter(request, out string name);
                        parameters[name] = value;
                    }
                }
                else
                    sql = Encoding.Unicode.GetString(request.ReadBytes(message.Length - (int)request.BaseStream.Position));
                // Only the first result set of a batch is sent back, while SQL Server streams
                // every result set.
                result = session.Execute(sql, parameters);
            }
            catch (Exception e)
            {
                reply.Write((byte)0xAA);
                reply.Write((ushort)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * ServerName.Length + 1 + 4));
                // Every failure is reported as error 50000 with severity 16, whereas SQL Server
                // reports the number and severity of the actual error.
                reply.Write(50000);
                reply.Write((byte)1);
                reply.Write((byte)16);
                reply.Write((ushort)e.Message.Length);
                reply.Write(Encoding.Unicode.GetBytes(e.Message));
                WriteBVarChar(reply, ServerName);
                WriteBVarChar(reply, "");
                reply.Write(1);
                WriteDone(reply, 0x02, 0, 0);
                return;
            }
            if (result == null)
            {
                WriteDone(reply, 0, 0, 0);
                return;
            }
            // COLMETADATA with every column NVARCHAR(4000), then a ROW per row, then DONE.
            reply.Write((byte)0x81);
            reply.Write((ushort)result.Columns.Length);
            foreach (string column in result.Columns)
            {
                reply.Write(0u);
                reply.Write((ushort)0x0001);
                reply.Write((byte)0xE7);
                reply.Write((ushort)8000);
                reply.Write(Collation);
                WriteBVarChar(reply, column);
            }
            foreach (object[] row in result.Rows)
            {
                reply.Write((byte)0xD1);
                foreach (object value in row)
                {
                    if (value is DBNull)
                    {
                        reply.Write((ushort)0xFFFF);
                        continue;
                    }
                    // Each value goes out as its invariant text, so a client reads strings where
                    // SQL Server would send ints, decimals or dates.
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    reply.Write((ushort)text.Length);
                    reply.Write(text);
                }
            }
            WriteDone(reply, 0x10, 0xC1, result.Rows.Count);
        }

        // An RPC parameter: name, status, TYPE_INFO and value, for INTN, NVARCHAR and NTEXT.
        static object ReadParameter(BinaryReader request, out string name)
        {
            name = new string(request.ReadChars(request.ReadByte()));
            request.ReadByte();
            byte type = request.ReadByte();
            switch (type)
            {
                case 0x26:
                    request.ReadByte();
                    switch (request.ReadByte())
                    {
                        case 0: return null;
                        case 1: return request.ReadByte();
                        case 2: return request.ReadInt16();
                        case 4: return request.ReadInt32();
                        default: return request.ReadInt64();
                    }
                case 0xE7:
                    request.ReadBytes(2 + Collation.Length);
                    int length = request.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(request.ReadBytes(length));
                case 0x63:
                    request.ReadBytes(4 + Collation.Length);
                    int textLength = request.ReadInt32();
                    return textLength == -1 ? null : Encoding.Unicode.GetString(request.ReadBytes(textLength));
                default:
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
            }
        }

        static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        static void WriteDone(BinaryWriter writer, ushort status, ushort command, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(command);
            writer.Write(rows);
        }
    }
}
