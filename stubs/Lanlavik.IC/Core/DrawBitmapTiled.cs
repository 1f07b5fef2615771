// Stand-in for the maker's framework class Lanlavik.IC.Core.DrawBitmapTiled: draws the map of a renderer on a bitmap
// larger than the renderer draws at once, one tile (at most the renderer's MaxViewSize) a step (MoveNext), the
// renderer's device surface being the bitmap's size.
using System;
using System.Drawing;

namespace Lanlavik.IC.Core
{
    public class DrawBitmapTiled
    {
        private readonly DrawBitmap _drawBitmap;
        private readonly Bitmap _target;
        private int _column;
        private int _line;

        public DrawBitmapTiled(DrawBitmap drawBitmap, Bitmap target)
        {
            _drawBitmap = drawBitmap;
            _target = target;
            _drawBitmap.Engine.DeviceSize = target.Size;
        }

        /// <summary>Draws the next tile on the bitmap; false once every tile is drawn.</summary>
        public bool MoveNext()
        {
            Size tile = _drawBitmap.MaxViewSize;
            int x = _column * tile.Width, y = _line * tile.Height;
            if (tile.Width <= 0 || tile.Height <= 0 || y >= _target.Height)
                return false;
            var zone = new Rectangle(x, y, Math.Min(tile.Width, _target.Width - x), Math.Min(tile.Height, _target.Height - y));
            _drawBitmap.Engine.ViewSize = zone.Size;
            _drawBitmap.Engine.ViewZone = zone;
            _drawBitmap.Draw();
            using (Bitmap drawn = _drawBitmap.GetBitmap())
            using (Graphics graphics = Graphics.FromImage(_target))
                graphics.DrawImageUnscaled(drawn, zone.X, zone.Y);
            if (x + tile.Width >= _target.Width)
            {
                _column = 0;
                _line++;
            }
            else
                _column++;
            return true;
        }
    }
}
