/*
 * Adapts the Shtrih library's TLV list to ITLVList. Tags are added through the two overloads, and
 * GetData returns the bytes the library encodes from them.
 */
using System;
using Fiscal.Shtrih.PlatformDepended;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal sealed class WindowsTLVList : ITLVList
    {
        readonly com.shtrih.fiscalprinter.command.TLVList _tlvList;

        public WindowsTLVList(com.shtrih.fiscalprinter.command.TLVList tlvList)
        {
            // Rejects null at construction so every later call can use the list without checking.
            _tlvList = tlvList
                       ?? throw new ArgumentNullException(nameof(tlvList));
        }

        public object PlatformObject => _tlvList;

        public void Add(int tagId, string tagValue)
        {
            _tlvList.add(tagId, tagValue);
        }

        /// <summary>
        /// The len argument goes to the library with the numeric value; how it encodes the value is
        /// up to the library.
        /// </summary>
        public void Add(int tagId, long tagValue, int len)
        {
            _tlvList.add(tagId, tagValue, len);
        }

        public byte[] GetData()
            => _tlvList.getData();
    }
}
