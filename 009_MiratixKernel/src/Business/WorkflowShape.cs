/*
 * Holds the drawing data for one workflow shape: a type, a position object, a size object,
 * separate Width and Height values, and colors kept as text.
 */
using System;

namespace Miratix.Kernel.Business
{
    public class WorkflowShape :TrackableItem
    {
        public string Type { get; set; }
        public ShapePosition Position { get; set; }
        public ShapeSize Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string BackColor { get; set; }
        public string FontColor { get; set; }
        public string BorderColor { get; set; }

        /// <summary>
        /// Creates the position and size objects and sets the colors to empty strings, so none of
        /// them start null. Type stays null, and Width and Height start at 0.
        /// </summary>
        public WorkflowShape()
        :base()
        {
            this.Position = new ShapePosition();
            this.Size = new ShapeSize();
            this.BackColor = string.Empty;
            this.FontColor = string.Empty;
            this.BorderColor = string.Empty;
        }
    }
}
