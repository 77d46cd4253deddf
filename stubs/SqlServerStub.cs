// Stand-in for SQL Server, not SQL Server: just enough TDS on 127.0.0.1:1433 for System.Data.SqlClient (PRELOGIN
// without encryption, LOGIN7, SQL batch, RPC). It holds the rows of dbo.BudgetEstimateUpload_View in memory, seeded from
// the XML file given as argument, answers the export's FOR XML query from them, adds the rows of @xml when IFMS.InsertXML
// runs, and answers anything else with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Every connection runs on its own thread but shares the one rows list, locked on each read and
/// add, so rows that an insert adds on one connection show up in later exports on any other.
/// </summary>
class SqlServerStub
{
    static readonly List<XElement> rows = new List<XElement>();
    static readonly Regex forXml = new Regex(@"^\s*SELECT (.+) FROM dbo\.BudgetEstimateUpload_View FOR XML RAW\('(\w+)'\), ROOT\('(\w+)'\), ELEMENTS\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    static void Main(string[] args)
    {
        AddRows(File.ReadAllText(args[0]));
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void AddRows(string xml)
    {
        lock (rows) rows.AddRange(XElement.Parse(xml).Elements());
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                int type;
                byte[] request;
                while ((request = Receive(reader, out type)) != null)
                {
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    try
                    {
                        // Only prelogin, login, batch and RPC packets get a reply here; any other
                        // type, such as an attention, is dropped with no answer, while SQL Server
                        // acknowledges an attention with a DONE token.
                        if (type == 0x12) w.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 });
                        else if (type == 0x10) LoginAck(w);
                        else if (type == 0x01) Batch(w, request);
                        else if (type == 0x03) Rpc(w, new BinaryReader(new MemoryStream(request)));
                        else continue;
                    }
                    catch (Exception e)
                    {
                        reply.SetLength(0);
                        Error(w, e.Message);
                    }
                    Send(stream, reply.ToArray());
                }
            }
        }
        catch (IOException) { }
    }

    // One request: the bodies of its packets up to the one whose status has bit 0x01 (end of message).
    static byte[] Receive(BinaryReader reader, out int type)
    {
        var message = new MemoryStream();
        byte[] header;
        do
        {
            header = reader.ReadBytes(8);
            if (header.Length < 8) { type = 0; return null; }
            byte[] body = reader.ReadBytes((header[2] << 8 | header[3]) - 8);
            message.Write(body, 0, body.Length);
        } while ((header[1] & 1) == 0);
        type = header[0];
        return message.ToArray();
    }

    static void Send(Stream stream, byte[] data)
    {
        for (int at = 0; ; at += 4088)
        {
            int n = Math.Min(4088, data.Length - at);
            bool last = at + n == data.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(data, at, n);
            if (last) return;
        }
    }

    /// <summary>
    /// Accepts every login without reading the request, so no user name or password is checked,
    /// unlike SQL Server, which refuses a login it cannot authenticate.
    /// </summary>
    static void LoginAck(BinaryWriter w)
    {
        w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
        w.Write((byte)0xAD);
        w.Write((short)(10 + 2 * "stub".Length));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        Text(w, "stub", false);
        w.Write(new byte[] { 1, 0, 0, 0 });
        Done(w, 0xFD, 0);
    }

    static void Batch(BinaryWriter w, byte[] request)
    {
        int headers = BitConverter.ToInt32(request, 0);
        var query = forXml.Match(Encoding.Unicode.GetString(request, headers, request.Length - headers));
        if (!query.Success) throw new Exception("The stand-in runs only the FOR XML query on dbo.BudgetEstimateUpload_View.");
        var root = new XElement(query.Groups[3].Value);
        lock (rows)
            foreach (var row in rows)
                root.Add(new XElement(query.Groups[2].Value,
                    query.Groups[1].Value.Split(',').Select(column => row.Element(column.Trim())).Where(e => e != null)));
        byte[] xml = Encoding.Unicode.GetBytes(root.ToString(SaveOptions.DisableFormatting));
        w.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
        Text(w, "XML_F52E2B61-18A1-11d1-B105-00805F49916B", false);
        for (int at = 0, n; at < xml.Length; at += n)
        {
            w.Write((byte)0xD1);
            w.Write((short)(n = Math.Min(4066, xml.Length - at)));
            w.Write(xml, at, n);
        }
        Done(w, 0xFD, 0);
    }

    static void Rpc(BinaryWriter w, BinaryReader r)
    {
        r.ReadBytes(r.ReadInt32() - 4);
        string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadUInt16()));
        if (!name.Equals("IFMS.InsertXML", StringComparison.OrdinalIgnoreCase))
            throw new Exception("Could not find stored procedure '" + name + "'.");
        r.ReadBytes(2);                      // option flags
        r.ReadBytes(2 * r.ReadByte() + 2);   // parameter name, status, type
        int max = r.ReadUInt16();
        r.ReadBytes(5);                      // collation
        var value = new MemoryStream();
        if (max < 0xFFFF)
        {
            byte[] data = r.ReadBytes(r.ReadUInt16());
            value.Write(data, 0, data.Length);
        }
        else
        {
            r.ReadInt64();                   // PLP: total length, then chunks up to one of length 0
            for (int n; (n = r.ReadInt32()) > 0;) value.Write(r.ReadBytes(n), 0, n);
        }
        AddRows(Encoding.Unicode.GetString(value.ToArray()));
        Done(w, 0xFE, 0);
    }

    static void Error(BinaryWriter w, string message)
    {
        w.Write((byte)0xAA);
        w.Write((short)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "stub".Length + 1 + 4));
        // Every failure is reported as error 50000 with severity 16, whereas SQL Server gives each
        // kind of error its own number.
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        Text(w, message, true);
        Text(w, "stub", false);
        Text(w, "", false);
        w.Write(1);
        Done(w, 0xFD, 2);
    }

    static void Text(BinaryWriter w, string text, bool wide)
    {
        if (wide) w.Write((short)text.Length); else w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    static void Done(BinaryWriter w, byte token, short status)
    {
        w.Write(token);
        w.Write(status);
        w.Write((short)0);
        w.Write(0L);
    }
}
