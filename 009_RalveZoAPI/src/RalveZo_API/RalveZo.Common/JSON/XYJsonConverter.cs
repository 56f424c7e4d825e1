using RalveZo.Common.Structs;
using Newtonsoft.Json;
using System;

namespace RalveZo.Common.JSON
{
    public class XYJsonConverter : JsonConverter<XY>
    {
        public override void WriteJson(JsonWriter writer, XY value, JsonSerializer serializer)
        {
            string str = string.Format("{0},{1}", value.X, value.Y);
            writer.WriteValue(str);
        }

        public override XY ReadJson(JsonReader reader, Type objectType, XY existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string[] xysplit = ((string)reader.Value).Split(',');
            string x = xysplit[0];
            string y = xysplit[1];
            double.TryParse(x, out double resultnumX);
            double.TryParse(y, out double resultnumY);
            return new XY(resultnumX, resultnumY);
        }
    }
}
