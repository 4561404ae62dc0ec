// Stand-in for the data provider assembly that SerializedDataProviderConfiguration.InitializeFromDataProvider
// accepts: the marker interface and one serializable provider with get/set properties.
using System;
using System.Runtime.Serialization;

namespace evrilix.Reporting.DataProviders
{
    /// <summary>
    /// Marker interface of the data providers; the client library calls none of its members.
    /// </summary>
    public interface IDataProvider
    {
    }

    /// <summary>
    /// A data provider that reads a separated text file.
    /// </summary>
    [Serializable]
    public class CsvDataProvider : IDataProvider, ISerializable
    {
        public CsvDataProvider()
        {
        }

        protected CsvDataProvider(SerializationInfo info, StreamingContext context)
        {
            FileName = info.GetString(nameof(FileName));
            Separator = info.GetString(nameof(Separator));
            TableName = info.GetString(nameof(TableName));
        }

        public string FileName { get; set; }
        public string Separator { get; set; } = ";";
        public string TableName { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(FileName), FileName);
            info.AddValue(nameof(Separator), Separator);
            info.AddValue(nameof(TableName), TableName);
        }
    }
}
