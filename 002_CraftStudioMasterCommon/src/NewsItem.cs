/*
 * Holds a news entry and writes it to or reads it from a binary stream in one fixed field order.
 */
using System;
using System.IO;

namespace CraftStudioMasterCommon
{
    public class NewsItem
    {
        public int Id;
        public string Title;
        public string Content;
        public DateTime PublishDate;

        public NewsItem(int _iId, string _strTitle, string _strContent, DateTime _publishDate)
        {
            Id = _iId;
            Title = _strTitle;
            Content = _strContent;
            PublishDate = _publishDate;
        }

        public void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Id);
            _writer.Write(Title);
            _writer.Write(Content);
            // ToBinary keeps the DateTimeKind along with the ticks, and FromBinary restores both.
            _writer.Write(PublishDate.ToBinary());
        }

        public static NewsItem Deserialize(BinaryReader _reader)
        {
            // Arguments evaluate left to right, so these reads match Serialize's write order.
            return new NewsItem(_reader.ReadInt32(), _reader.ReadString(), _reader.ReadString(), DateTime.FromBinary(_reader.ReadInt64()));
        }
    }
}
