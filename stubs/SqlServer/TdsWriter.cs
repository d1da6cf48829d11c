// Sustituye a SQL Server: arma los tokens de respuesta TDS 7.4 (LOGINACK, ENVCHANGE, COLMETADATA,
// ROW, RETURNVALUE, ERROR, DONE...) que System.Data.SqlClient lee.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServer
{
    /// <summary>
    /// Builds TDS response tokens in an in-memory buffer, writing 16-bit values low byte first and
    /// strings as UTF-16 after a character-count prefix. LOGINACK, text ENVCHANGE and ERROR/INFO
    /// tokens are first written to a separate writer, so their byte length can go ahead of the
    /// body. Each column writes its own type info and values.
    /// </summary>
    internal sealed class TdsWriter
    {
        public const byte TokenColMetadata = 0x81, TokenRow = 0xD1, TokenDone = 0xFD, TokenDoneProc = 0xFE,
            TokenDoneInProc = 0xFF, TokenEnvChange = 0xE3, TokenLoginAck = 0xAD, TokenError = 0xAA,
            TokenInfo = 0xAB, TokenReturnStatus = 0x79, TokenReturnValue = 0xAC;
        public const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1;

        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream _buffer = new MemoryStream();

        public byte[] ToArray() { return _buffer.ToArray(); }
        public long Length { get { return _buffer.Length; } }

        public void Byte(byte b) { _buffer.WriteByte(b); }
        public void Bytes(byte[] b) { _buffer.Write(b, 0, b.Length); }
        public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void ULong(ulong v) { Bytes(BitConverter.GetBytes(v)); }

        public void BVarChar(string s)
        {
            s = s ?? string.Empty;
            Byte((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            s = s ?? string.Empty;
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void Done(byte token, ushort status, ushort curCmd, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(rows);
        }

        /// <summary>ENVCHANGE con valores de texto (base, idioma, tamaño de paquete).</summary>
        public void EnvChange(byte type, string newValue, string oldValue)
        {
            var inner = new TdsWriter();
            inner.Byte(type);
            inner.BVarChar(newValue);
            inner.BVarChar(oldValue);
            Byte(TokenEnvChange);
            UShort((int)inner.Length);
            Bytes(inner.ToArray());
        }

        /// <summary>ENVCHANGE con valores binarios (intercalación, transacciones, reinicio).</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(TokenEnvChange);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length);
            Bytes(newValue);
            Byte((byte)oldValue.Length);
            Bytes(oldValue);
        }

        public void LoginAck()
        {
            var inner = new TdsWriter();
            inner.Byte(0x01);                       // interfaz SQL
            inner.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            inner.BVarChar("Microsoft SQL Server");
            inner.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });       // 15.0.2000
            Byte(TokenLoginAck);
            UShort((int)inner.Length);
            Bytes(inner.ToArray());
        }

        public void Message(byte token, int number, byte cls, string text)
        {
            var inner = new TdsWriter();
            inner.Int(number);
            inner.Byte(1);   // estado
            inner.Byte(cls);
            inner.UsVarChar(text);
            inner.BVarChar("miratix");
            inner.BVarChar(string.Empty);
            inner.Int(1);
            Byte(token);
            UShort((int)inner.Length);
            Bytes(inner.ToArray());
        }

        public void ColMetadata(IList<TdsColumn> columns)
        {
            Byte(TokenColMetadata);
            UShort(columns.Count);
            foreach (TdsColumn c in columns)
            {
                UInt(0);        // UserType
                // Every column is reported as nullable and updatable, whatever its data. SQL
                // Server instead reports each column's actual flags.
                UShort(0x0001 | 0x0008); // anulable, actualizable
                c.WriteTypeInfo(this);
                BVarChar(c.Name);
            }
        }

        public void Row(IList<TdsColumn> columns, object[] values)
        {
            Byte(TokenRow);
            for (int i = 0; i < columns.Count; i++)
                columns[i].WriteValue(this, values[i]);
        }

        public void ReturnStatus(int value)
        {
            Byte(TokenReturnStatus);
            Int(value);
        }

        public void ReturnValue(int ordinal, string name, TdsColumn type, object value)
        {
            Byte(TokenReturnValue);
            UShort(ordinal);
            BVarChar(name);
            Byte(0x01);     // parámetro de salida
            UInt(0);        // UserType
            UShort(0x0001); // anulable
            type.WriteTypeInfo(this);
            type.WriteValue(this, value);
        }
    }
}
