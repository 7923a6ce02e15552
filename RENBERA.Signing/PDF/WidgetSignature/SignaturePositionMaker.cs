/*
 * Looks for a new position for a signature rectangle inside the free areas of the selected pages.
 * Each visible free area, given in global layout coordinates, is moved into its page's own
 * coordinates by subtracting that page's offset. The search runs on a grid the size of the
 * smallest selected page. Before the search, the signature size and the start direction are
 * adjusted for the page rotation. The result is the found offset, or null when no selected page
 * exists or no place is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;

namespace RENBERA.Signing.PDF.WidgetSignature
{
    internal class SignaturePositionMaker
    {
        public Point_TD? ComputeNewSignPosition(Area_TD sigArea, int documentRotation, HashSet<int> pages
            , (PageInfo[] renderedPDFPages, List<(VisibleRectangleD CropBox, int[] PageIndexes)> visibleParts) pdfData
            , SignaturePositionCalculatorD.Direction startDiretion)
        {
            var freeSpaces = new List<VisibleRectangleD>();
            foreach (var vp in pdfData.visibleParts)
            {
                foreach (int pi in vp.PageIndexes)
                {
                    // pages holds 1-based numbers, while the page indexes are 0-based, so index 0
                    // matches page 1.
                    if (pages.Contains(pi + 1) == false)
                    {
                        continue;
                    }
                    var pinfo = pdfData.renderedPDFPages[pi];
                    // Moves the free area into the page's own coordinates. An area at 500,120 on a
                    // page placed at 0,400 becomes -400... only in X and Y offsets, i.e. 500-0 and
                    // 120-400; the width and height are kept.
                    var ofp = new VisibleRectangleD(vp.CropBox.OffsetX - pinfo.PageOffset.OffsetX
                        , vp.CropBox.OffsetY - pinfo.PageOffset.OffsetY
                        , vp.CropBox.Width
                        , vp.CropBox.Height);
                    freeSpaces.Add(ofp);
                }
            }
            // Number is treated as 0-based here as well. When none of the rendered pages is
            // selected there is nothing to search, so null is returned.
            var renderedPages = pdfData.renderedPDFPages.Where(x => pages.Contains(x.Number + 1)).ToArray();
            if (renderedPages.Length == 0)
            {
                return null;
            }

            // Using the smallest selected page means a spot that is found fits on every selected
            // page.
            var smallestPageDimension = SignaturePositionCalculatorD.GetSmallestDimension(renderedPages);

            var spc = new SignaturePositionCalculatorD(smallestPageDimension.Width, smallestPageDimension.Height, freeSpaces.ToArray());

            // On pages turned 90 or 270 degrees the width and height are swapped. A 60×20 area is
            // searched as 20×60.
            var signAreaSize = Helper_Get_WidthHeight(sigArea.Width, sigArea.Height, documentRotation);

            var startSignArea = new VisibleRectangleD(sigArea.OffsetX, sigArea.OffsetY, signAreaSize.width, signAreaSize.height);
            // The search direction is turned to match the page rotation before Find is called.
            var startdir = ModifyDirectionByDocumentRotation(startDiretion, documentRotation);
            VisibleRectangleD? endposition = spc.Find(startSignArea, startdir, true);
            if (endposition != null)
            {
                return new Point_TD(endposition.Value.OffsetX, endposition.Value.OffsetY);
            }

            return null;
        }

        /// <summary>
        /// Each 90 degrees of page rotation turns the direction once counter-clockwise. With 180
        /// degrees, Up becomes Left and then Down. Any other rotation leaves the direction
        /// unchanged.
        /// </summary>
        SignaturePositionCalculatorD.Direction ModifyDirectionByDocumentRotation(
            SignaturePositionCalculatorD.Direction startDirection, int pdfRotation)
        {
            switch (pdfRotation)
            {
                case 0:
                    return startDirection;
                case 90:
                    return CounterClockvise(startDirection);
                case 180:
                    return CounterClockvise(CounterClockvise(startDirection));
                case 270:
                    return CounterClockvise(CounterClockvise(CounterClockvise(startDirection)));
            }
            return startDirection;
        }
        SignaturePositionCalculatorD.Direction CounterClockvise(SignaturePositionCalculatorD.Direction direction)
        {
            switch (direction)
            {
                case SignaturePositionCalculatorD.Direction.Up: return SignaturePositionCalculatorD.Direction.Left;
                case SignaturePositionCalculatorD.Direction.Left: return SignaturePositionCalculatorD.Direction.Down;
                case SignaturePositionCalculatorD.Direction.Down: return SignaturePositionCalculatorD.Direction.Right;
                case SignaturePositionCalculatorD.Direction.Right: return SignaturePositionCalculatorD.Direction.Up;
            }
            throw new InvalidOperationException();
        }

        (double width, double height) Helper_Get_WidthHeight(double width, double height, int pdfRotation)
        {
            // Only 90 and 270 swap the two values. Every other rotation, including ones not
            // listed, keeps them as they are.
            switch (pdfRotation)
            {
                case 0:
                case 180:
                    return (width, height);
                case 90:
                case 270:
                    return (height, width);
                default:
                    return (width, height);
            }
        }
    }
}
