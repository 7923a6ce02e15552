/*
 * Runs the same axis-by-axis search for a free spot as the integer calculator, but for rectangles
 * with fractional coordinates. Every span is widened to whole cells by TransformDToInt, taking the
 * floor of the start and the ceiling of the end, before it is marked or searched. Offsets come
 * back as whole units. Each Find method first tests whether the rectangle's current span along its
 * axis is already free and returns null if so. Null can therefore mean that no move is needed or
 * that no spot was found. The two lookups are shared, and every check and every search rebuilds
 * them.
 */
using System;
using System.Collections.Generic;
using RENBERA.Signing.Classes.Primitives;


namespace RENBERA.Signing.PDF.Tools.Signature
{
    /// <summary>
    /// Copy pasta
    /// </summary>
    class SignaturePositionCalculatorD
    {
        public enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        private double _width;
        private double _height;

        /// <summary>
        /// Obstacles for every check and search; the constructor stores the array reference it is
        /// given.
        /// </summary>
        VisibleRectangleD[] _visibleRectangles;

        FastRangesLookup _fastRangesLookup_Y;
        FastRangesLookup _fastRangesLookup_X;

        public SignaturePositionCalculatorD(double pageWidth, double pageHeight, VisibleRectangleD[] visibleRectangle) 
        {
            _height = pageHeight;
            _width = pageWidth;

            _visibleRectangles = visibleRectangle;

            // Page size is rounded up so a fractional last unit still gets a cell: a height of
            // 841.9 gives 842 cells.
            _fastRangesLookup_Y = new FastRangesLookup((int)Math.Ceiling(pageHeight));
            _fastRangesLookup_X = new FastRangesLookup((int)Math.Ceiling(pageWidth));
        }

        /// <summary>
        /// Metoda na zigistení minimálních rozměrů ISRAW, jelikož
        /// dokumenty nemusí obsahovat stejné rozměry a je tedy treba oslovit
        /// všechny a vzit jenom nejmensí rozměry
        /// </summary>
        /// <param name="pageInfos"></param>
        /// <returns></returns>
        public static Dimension_TD GetSmallestDimension(PageInfo[] pageInfos)
        {
            // An empty array returns double.MaxValue for both sides.
            double width = double.MaxValue;
            double height = double.MaxValue;

            foreach(var pi in pageInfos) 
            {
                if(width > pi.WidthReal) 
                {
                    width = pi.WidthReal;
                }
                if(height > pi.HeightReal) {
                    height = pi.HeightReal;
                }
            }
            
            return new Dimension_TD(width, height);
        }

        /// <summary>
        /// Vrací novou pozici v daném insruginím směru 
        /// pokud takova existuje jinak null
        /// </summary>
        /// <param name="vr"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public VisibleRectangleD? Find(VisibleRectangleD vr, Direction direction, bool moveBackIfOut = true) 
        {

            if(direction == Direction.Down)
                return FindDown(vr, moveBackIfOut);

            if(direction == Direction.Up)
                return FindUp(vr, moveBackIfOut);

            if(direction == Direction.Left)
                return FindLeft(vr, moveBackIfOut);

            if(direction == Direction.Right)
                return FindRight(vr, moveBackIfOut);

            // Reached only for a value outside the four named members.
            return null;
        }

        public VisibleRectangleD? FindUp(VisibleRectangleD vr, bool moveBackIfOut = true)
        {
            // Returns null when the current Y span is already free in its column. A span that
            // reaches outside the page counts as not free, so it goes on to the search.
            if(CheckRangeEmptyY(vr))
                return null;
            VisibleRectangleD useVR = vr; 
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindUpIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback against the top edge with no overlap check, floored to a whole unit:
                // page height 842 and rectangle height 50.5 give floor(790.5) = 790.
                nextNewIndex = (int)Math.Floor(_height - 1 - vr.Height);
            }

            if(nextNewIndex < 0) 
                return null;

            // The int index becomes the offset, so every moved rectangle sits on a whole unit.
            useVR.OffsetY = nextNewIndex;
            return useVR;
        }

        

        public VisibleRectangleD? FindDown(VisibleRectangleD vr, bool moveBackIfOut = true)
        {
            if(CheckRangeEmptyY(vr))
                return null;
            VisibleRectangleD useVR = vr;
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

        public VisibleRectangleD ? FindLeft(VisibleRectangleD vr, bool moveBackIfOut = true)
        {
            // Same early exit as FindUp, tested on the X span against rectangles in its row.
            if(CheckRangeEmptyX(vr))
                return null;

            VisibleRectangleD useVR = vr;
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

        public VisibleRectangleD? FindRight(VisibleRectangleD vr, bool moveBackIfOut = true)
        {
            if(CheckRangeEmptyX(vr))
                return null;
            VisibleRectangleD useVR = vr;
            //všechny podpisy co se tykaji této oblasti
            int nextNewIndex = FindRightIndex(vr);

            if(nextNewIndex < 0 & moveBackIfOut) 
            {
                // Fallback against the right edge: page width 595.3 and rectangle width 120 give
                // floor(474.3) = 474.
                nextNewIndex = (int)Math.Floor(_width - 1- vr.Width);
            }
            
            if(nextNewIndex < 0) 
                return null;

            useVR.OffsetX = nextNewIndex;
            return useVR;
        }


        /// <summary>
        /// Fills the Y lookup from rectangles touching the X span, then tests cells floor(OffsetY)
        /// through ceil(OffsetY + Height) - 1. For example, OffsetY 10.4 and Height 20.3 test cells
        /// 10..30. The lookup is left filled, but each Find*Index method clears and refills it on
        /// its own.
        /// </summary>
        bool CheckRangeEmptyY(VisibleRectangleD vr) 
        {
            var visibleRanges = Helper_GetAllSignaturesIn_XInterval(vr.OffsetX, vr.OffsetX2);

            _fastRangesLookup_Y.Clear();
            Helper_FillLookup_Y(visibleRanges);

            var rng = FastRangesLookup.TransformDToInt(vr.OffsetY, vr.Height);
            return _fastRangesLookup_Y.IsRangeFree(new sRange(rng.Start, rng.Length));
        }

        bool CheckRangeEmptyX(VisibleRectangleD vr) 
        {
            var visibleRanges = Helper_GetAllSignaturesIn_YInterval(vr.OffsetY, vr.OffsetY2);

            _fastRangesLookup_X.Clear();
            Helper_FillLookup_X(visibleRanges);

            var rng = FastRangesLookup.TransformDToInt(vr.OffsetX, vr.Width);
            return _fastRangesLookup_X.IsRangeFree(new sRange(rng.Start, rng.Length));
        }
        

        /// <summary>
        /// The double overload of the search widens OffsetY and Height with TransformDToInt before
        /// scanning.
        /// </summary>
        int FindUpIndex(VisibleRectangleD vr) 
        {
            var visibleRanges = Helper_GetAllSignaturesIn_XInterval(vr.OffsetX, vr.OffsetX2);

            _fastRangesLookup_Y.Clear();
            Helper_FillLookup_Y(visibleRanges);

            return _fastRangesLookup_Y.SearchNextFreeSpace_Up(vr.OffsetY, vr.Height);
        }

        public int FindDownIndex(VisibleRectangleD vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_XInterval(vr.OffsetX, vr.OffsetX2);

            _fastRangesLookup_Y.Clear();
            Helper_FillLookup_Y(visibleRanges);
            int id = _fastRangesLookup_Y.SearchNextFreeSpace_Down(vr.OffsetY, vr.Height);
            // The Down scan returns the top cell of the widened span, and subtracting ceil(Height)
            // lands below its bottom. For example, OffsetY 100.5 and Height 20.2 widen to start
            // 100 and length 21. The scan begins at 120 and, with nothing in the way, returns 120,
            // giving 120 - 21 = 99. Results below 0 become -1.
            id -= (int)Math.Ceiling(vr.Height);
            if(id < 0)
                id = -1;
            return id;
        }

        public int FindLeftIndex(VisibleRectangleD vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_YInterval(vr.OffsetY, vr.OffsetY2);

            _fastRangesLookup_X.Clear();
            Helper_FillLookup_X(visibleRanges);
            int id = _fastRangesLookup_X.SearchNextFreeSpace_Down(vr.OffsetX, vr.Width);
            // Same arithmetic on X, using ceil(Width).
            id -= (int)Math.Ceiling(vr.Width);
            if(id < 0) 
                id = -1;
            return id;
        }

        /// <summary>
        /// Returns the first whole X at or right of floor(OffsetX) with enough free cells for the
        /// widened width, or -1.
        /// </summary>
        public int FindRightIndex(VisibleRectangleD vr)
        {
            var visibleRanges = Helper_GetAllSignaturesIn_YInterval(vr.OffsetY, vr.OffsetY2);

            _fastRangesLookup_X.Clear();
            Helper_FillLookup_X(visibleRanges);
            return _fastRangesLookup_X.SearchNextFreeSpace_Up(vr.OffsetX, vr.Width);
        }


        

        //Samotny smecky pro nactení

        void Helper_FillLookup_Y(List<VisibleRectangleD> visibleRanges) 
        {
            foreach(var vr in visibleRanges) 
            {
                // The double sRange constructor widens obstacles the same way, so one at 10.4 with
                // height 20.3 blocks cells 10..30.
                _fastRangesLookup_Y.SetRange(new sRange(vr.OffsetY, vr.Height));
            }
        }

        void Helper_FillLookup_X(List<VisibleRectangleD> visibleRanges) 
        {
            foreach(var vr in visibleRanges) 
            {
                _fastRangesLookup_X.SetRange(new sRange(vr.OffsetX, vr.Width));
            }
        }

        List<VisibleRectangleD> Helper_GetAllSignaturesIn_YInterval(double y, double y2)
        {
            List<VisibleRectangleD> visibleRangesData = new List<VisibleRectangleD>();
            foreach(var vr in _visibleRectangles) 
            {
                // Inclusive overlap test on doubles: a rectangle that merely touches y or y2
                // counts as an obstacle.
                if(vr.OffsetY <= y2 && vr.OffsetY + vr.Height >= y)
                    visibleRangesData.Add(vr);
            }
            return visibleRangesData;
        }


        List<VisibleRectangleD> Helper_GetAllSignaturesIn_XInterval(double x, double x2)
        {
            List<VisibleRectangleD> visibleRangesData = new List<VisibleRectangleD>();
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
