/*
 * Models a workflow diagram shape that tracks its own change state. It is built either with
 * defaults or by parsing a diagram JSON element. Create reads id, state, type, position and size
 * from the JSON and maps the type to a one-letter ShapeType code. Colours are not read there, so
 * they keep the constructor's empty strings.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace Miratix.Kernel.BPM
{
    [Serializable()]
    [JsonConverter(typeof(WorkflowShapeConverter))]
    public class WorkflowShape : TrackableItem
    {
        public string Type { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string BackColor { get; set; }
        public string FontColor { get; set; }
        public string BorderColor { get; set; }
        public static WorkflowShape Create(string json)
        {
            var shape = new WorkflowShape();
            var item = JObject.Parse(json);
            shape.ID = (int)item["id"];
            shape.State = item["state"].ToString();

            // Only the exact text "basic.Rect" yields a rectangle; any other type string becomes a
            // diamond.
            if (item["type"].ToString() == "basic.Rect")

                shape.Type = ShapeType.Rectangle;
            else

                shape.Type = ShapeType.Diamond;



            // Position and size are parsed again from their string form as nested objects holding
            // x/y and width/height.
            var position = JObject.Parse(item["position"].ToString());
            shape.PositionX = (int)position["x"];
            shape.PositionY = (int)position["y"];
            var size = JObject.Parse(item["size"].ToString());
            shape.Width = (int)size["width"];
            shape.Height = (int)size["height"];
            return shape;
        }
        /// <summary>
        /// A new shape starts as "UNCHANGED" with ID 0.
        /// </summary>
        public WorkflowShape()
        {
            Type = ShapeType.Rectangle;
            BackColor = string.Empty;
            FontColor = string.Empty;
            BorderColor = string.Empty;
            State = "UNCHANGED";
            ID = 0;
        }
        public class ShapeType
        {
            public const string Rectangle = "R";
            public const string Diamond = "D";
        }

    }
}
