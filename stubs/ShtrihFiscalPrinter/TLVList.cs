// Stand-in for SHTRIH-M's com.shtrih.fiscalprinter.command.TLVList: builds fiscal-storage
// tag-length-value data (tag and length as 2 bytes little-endian, text in code page 866, numbers
// little-endian in the given number of bytes).
using System;
using System.Collections.Generic;
using System.Text;

namespace com.shtrih.fiscalprinter.command
{
    public class TLVList
    {
        private readonly List<byte> _data = new List<byte>();

        public void add(int tagId, string tagValue)
            => StubJournal.Run("TLVList.add", () => Add(tagId, Encoding.GetEncoding(866).GetBytes(tagValue)), tagId, tagValue);

        public void add(int tagId, long tagValue, int len)
            => StubJournal.Run("TLVList.add", () =>
            {
                var bytes = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    bytes[i] = (byte)(tagValue >> (8 * i));
                }
                Add(tagId, bytes);
            }, tagId, tagValue, len);

        public byte[] getData() => StubJournal.Run("TLVList.getData", () => _data.ToArray());

        private void Add(int tagId, byte[] value)
        {
            _data.AddRange(BitConverter.GetBytes((ushort)tagId));
            _data.AddRange(BitConverter.GetBytes((ushort)value.Length));
            _data.AddRange(value);
        }
    }
}
