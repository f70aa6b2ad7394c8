// Stand-in for the signature pad library (SignaturePad.Forms), which no registry serves here.
// It keeps the strokes the touch screen adds through AddStroke and draws them into a PNG with
// SkiaSharp; only the members the app calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png
    }

    public class SignaturePadView : ContentView
    {
        private readonly List<Point[]> strokes = new List<Point[]>();

        public Color StrokeColor { get; set; } = Color.Black;
        public Color SignatureLineColor { get; set; } = Color.Gray;
        public IEnumerable<IEnumerable<Point>> Strokes => strokes;

        public event EventHandler Cleared;
        public event EventHandler StrokeCompleted;

        /// <summary>
        /// The touch screen's way in: one finished stroke, in the pad's own coordinates.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            strokes.Add(points.ToArray());
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The strokes drawn on a white image as large as they reach; null when nothing is drawn.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            Point[] points = strokes.SelectMany(s => s).ToArray();
            if (points.Length == 0)
                return Task.FromResult<Stream>(null);
            int width = (int)points.Max(p => p.X) + 10, height = (int)points.Max(p => p.Y) + 10;
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = ToSkColor(StrokeColor), StrokeWidth = 3, Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round })
            {
                surface.Canvas.Clear(SKColors.White);
                foreach (Point[] stroke in strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (Point p in stroke.Skip(1))
                            path.LineTo((float)p.X, (float)p.Y);
                        if (stroke.Length == 1)
                            path.LineTo((float)stroke[0].X + 1, (float)stroke[0].Y);
                        surface.Canvas.DrawPath(path, paint);
                    }
                }
                using (SKImage image = surface.Snapshot())
                using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
            }
        }

        private static SKColor ToSkColor(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
