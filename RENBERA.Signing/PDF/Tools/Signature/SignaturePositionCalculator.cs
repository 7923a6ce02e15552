/*
 * Moves a rectangle along one axis to a spot where it no longer overlaps the other rectangles
 * passed to the constructor. For a vertical move it collects the rectangles whose X span touches
 * the moving one, marks their Y spans in a per-page occupancy lookup, then scans that lookup up or
 * down for a free run as long as the rectangle's height. Horizontal moves do the same with the
 * axes swapped. The two lookups are shared by all calls, and each search clears and refills one
 * before scanning, so calls on one instance must not interleave.
 */
using System.Collections.Generic;


namespace RENBERA.Signing.PDF.Tools.Signature
{
    public class SignaturePositionCalculator
    {
        public enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        private int _width;
        private int _height;

        /// <summary>
        /// Obstacles tested by every search; the constructor stores the array reference it is
        /// given.
        /// </summary>
        VisibleRectangle[] _visibleRectangles;

        /// <summary>
        /// One cell per unit of page height (Y) and page width (X); SetRange clips spans to these
        /// sizes, so the page edges bound every search.
        /// </summary>
        FastRangesLookup _fastRangesLookup_Y;
        FastRangesLookup _fastRangesLookup_X;

        public SignaturePositionCalculator(int pageWidth, int pageHeight, VisibleRectangle[] visibleRectangle) 
        {
            _height = pageHeight;
            _width = pageWidth;

            _visibleRectangles = visibleRectangle;

            _fastRangesLookup_Y = new FastRangesLookup(pageHeight);
            _fastRangesLookup_X = new FastRangesLookup(pageWidth);
        }

        /// <summary>
        /// Metoda na zigistení minimálních rozměrů ISRAW, jelikož
        /// dokumenty nemusí obsahovat stejné rozměry a je tedy treba oslovit
        /// všechny a vzit jenom nejmensí rozměry
        /// </summary>
        /// <param name="pageInfos"></param>
        /// <returns></returns>
        public static (int Width, int Height) GetSmallestDimension(PageInfo[] pageInfos)
        {
            // Starting at int.MaxValue lets any real page replace it; an empty array returns
            // (int.MaxValue, int.MaxValue).
            int width = int.MaxValue;
            int height = int.MaxValue;

            foreach(var pi in pageInfos) 
            {
                if(width > pi.Width) {
                    width = pi.Width;
                }
                if(height > pi.Height) {
                    height = pi.Height;
                }
            }
            
            return (width, height);
        }

        /// <summary>
        /// Vrací novou pozici v daném insruginím směru 
        /// pokud takova existuje jinak null
        /// </summary>
        /// <param name="vr"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public VisibleRectangle? Find(VisibleRectangle vr, Direction direction, bool moveBackIfOut = true) 
        {

            if(direction == Direction.Down)
                return FindDown(vr, moveBackIfOut);

            if(direction == Direction.Up)
                return FindUp(vr, moveBackIfOut);

            if(direction == Direction.Left)
                return FindLeft(vr, moveBackIfOut);

            if(direction == Direction.Right)
                return FindRight(vr, moveBackIfOut);

            // Reached only for a value outside the four named members, such as an integer cast to
            // Direction.
            return null;
        }

        /// <summary>
        /// Returns the lowest free Y at or above the current OffsetY; a rectangle that already fits
        /// where it is comes back at the same Y.
        /// </summary>
        public VisibleRectangle? FindUp(VisibleRectangle vr, bool moveBackIfOut = true)
        {
            VisibleRectangle useVR = vr;
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindUpIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback puts the rectangle against the top edge with no overlap check; a Height
                // of at least the page height makes this negative, so null is returned.
                nextNewIndex = _height - 1 - vr.Height;
            }

            if(nextNewIndex < 0) 
                return null;

            useVR.OffsetY = nextNewIndex;
            return useVR;
        }
        

        public VisibleRectangle? FindDown(VisibleRectangle vr, bool moveBackIfOut = true)
        {
            VisibleRectangle useVR = vr;
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindDownIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback puts the rectangle at Y 0 with no overlap check.
                nextNewIndex = 0;
            }
            
            if(nextNewIndex < 0) 
                return null;
            
            useVR.OffsetY = nextNewIndex;
            return useVR;

        }

        public VisibleRectangle ? FindLeft(VisibleRectangle vr, bool moveBackIfOut = true)
        {
            VisibleRectangle useVR = vr;
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindLeftIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback puts the rectangle at X 0 with no overlap check.
                nextNewIndex = 0;
            }
            
            if(nextNewIndex < 0) 
                return null;

            useVR.OffsetX = nextNewIndex;
            return useVR;


        }

        public VisibleRectangle? FindRight(VisibleRectangle vr, bool moveBackIfOut = true)
        {            
            VisibleRectangle useVR = vr;
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindRightIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback against the right edge with no overlap check: page width 600 and
                // rectangle width 150 give X 449.
                nextNewIndex = _width - 1 - vr.Width;
            }
            
            if(nextNewIndex < 0) 
                return null;

            useVR.OffsetX = nextNewIndex;
            return useVR;
        }
        

        /// <summary>
        /// The lookup must be cleared first, or spans marked by an earlier search would stay used.
        /// The result is the start of the first free run at or above OffsetY, or -1 when none fits
        /// below the top of the page.
        /// </summary>
        int FindUpIndex(VisibleRectangle vr) 
        {
            var visibleRanges = Helper_GetAllSignaturesIn_XInterval(vr.OffsetX, vr.OffsetX2);

            _fastRangesLookup_Y.Clear();
            Helper_FillLookup_Y(visibleRanges);

            return _fastRangesLookup_Y.SearchNextFreeSpace_Up(vr.OffsetY, vr.Height);
        }

        public int FindDownIndex(VisibleRectangle vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_XInterval(vr.OffsetX, vr.OffsetX2);

            _fastRangesLookup_Y.Clear();
            Helper_FillLookup_Y(visibleRanges);
            int id = _fastRangesLookup_Y.SearchNextFreeSpace_Down(vr.OffsetY, vr.Height);
            // The scan returns the top cell of the free run, so subtracting Height lands one below
            // its bottom cell. For example, OffsetY 100 and Height 20 with nothing in the way scan
            // from 119, find 100..119 free and return 119, giving 99. A free run that starts at 0
            // therefore yields -1, the same as no run.
            id -= vr.Height;
            if(id < 0)
                id = -1;
            return id;
        }

        public int FindLeftIndex(VisibleRectangle vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_YInterval(vr.OffsetY, vr.OffsetY2);

            _fastRangesLookup_X.Clear();
            Helper_FillLookup_X(visibleRanges);
            int id = _fastRangesLookup_X.SearchNextFreeSpace_Down(vr.OffsetX, vr.Width);
            // Same arithmetic as FindDownIndex, applied on X: OffsetX 30 and Width 10 on an empty
            // row give 39 - 10 = 29.
            id -= vr.Width;
            if(id < 0) 
                id = -1;
            return id;
        }

        /// <summary>
        /// Returns the first X at or right of OffsetX where Width cells are free, or -1.
        /// </summary>
        public int FindRightIndex(VisibleRectangle vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_YInterval(vr.OffsetY, vr.OffsetY2);

            _fastRangesLookup_X.Clear();
            Helper_FillLookup_X(visibleRanges);
            return _fastRangesLookup_X.SearchNextFreeSpace_Up(vr.OffsetX, vr.Width);
        }


        

        //Samotny smecky pro nactení

        void Helper_FillLookup_Y(List<VisibleRectangle> visibleRanges) 
        {
            foreach(var vr in visibleRanges) 
            {
                // SetRange clips each span to the page, so a rectangle partly off the page marks
                // only its cells on the page.
                _fastRangesLookup_Y.SetRange(new sRange(vr.OffsetY, vr.Height));
            }
        }

        void Helper_FillLookup_X(List<VisibleRectangle> visibleRanges) 
        {
            foreach(var vr in visibleRanges) 
            {
                _fastRangesLookup_X.SetRange(new sRange(vr.OffsetX, vr.Width));
            }
        }

        List<VisibleRectangle> Helper_GetAllSignaturesIn_YInterval(int y, int y2)
        {
            List<VisibleRectangle> visibleRangesData = new List<VisibleRectangle>();
            foreach(var vr in _visibleRectangles) 
            {
                // The test is inclusive, so a rectangle that only touches the interval still
                // counts: one spanning Y 0 to 50 is an obstacle for y = 50.
                if(vr.OffsetY <= y2 && vr.OffsetY + vr.Height >= y)
                    visibleRangesData.Add(vr);
            }
            return visibleRangesData;
        }


        List<VisibleRectangle> Helper_GetAllSignaturesIn_XInterval(int x, int x2)
        {
            List<VisibleRectangle> visibleRangesData = new List<VisibleRectangle>();
            foreach(var vr in _visibleRectangles) 
            {
                // Inclusive in the same way on X.
                if(vr.OffsetX <= x2 && vr.OffsetX + vr.Width >= x)
                    visibleRangesData.Add(vr);
            }
            return visibleRangesData;
        }



    }
}
