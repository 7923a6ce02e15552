using System;
using System.Diagnostics;
using System.Security.Cryptography;

namespace RENBERA.Signing.PDF.Tools.Signature
{
    /// <summary>
    /// Occupancy map along one axis with one byte per whole unit: 0 is free, 1 is used. Fractional
    /// positions are widened to whole units first.
    /// </summary>
    class FastRangesLookup
    {
        //Tohle je jen prasarna na rychlejší hledání
        //indexu 4 ky celých čísel nebo prostě prasárna s plochou

        private const int CONST_Free = 0;
        private const int CONST_Used = 1;

        private byte[] _searchArray;


        public FastRangesLookup(int maxDimension) 
        {
            _searchArray = new byte[maxDimension];
        }

        public void Clear()
        {
            _searchArray.AsSpan<byte>().Fill(CONST_Free);
        }

        /// <summary>
        /// Nastaví rozsah jako použitý v memory buffer
        /// </summary>
        /// <param name="range"></param>
        public void SetRange(sRange range) 
        {
            // A range wholly outside the array is ignored. A partly outside range is clipped. For
            // example, with 10 cells, Start -3 and Length 5 (End 1) marks cells 0-1.
            if (_searchArray.Length <= range.Start)
                return;
            if (range.End < 0)
                return;
            int start = range.Start;
            int length = range.Length;
            int end = range.End;
            
            if(start < 0)
                start = 0;
            
            if(end >= _searchArray.Length)
                end = _searchArray.Length - 1;

            // The length is recomputed from the clipped bounds.
            length = end - start + 1;


            Trace.WriteLine($"FastRangeLookup->SetRange: s{start}, l{length}");

            _searchArray.AsSpan<byte>(start, length).Fill(CONST_Used);
        }


        /// <summary>
        /// Testuje, jestli je rozsah celý 0 = false
        /// </summary>
        /// <param name="range">Range k testováni</param>
        /// <returns>True to je volny prostor</returns>
        public bool IsRangeFree(sRange range) 
        {            
            // A range that sticks out of the array counts as not free. A zero-length range inside
            // the array counts as free.
            if(range.Start < 0 || range.End >=  _searchArray.Length)
                return false;
            
            for(int i = 0;i< range.Length;i++) 
            {
                if(_searchArray[range.Start + i] == CONST_Used) 
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Otestuje, jeslti je od zadaného id a urciteja delka v rozsahu prsto od
        /// soucasti a pokud to 0k vrátí JO, když ne najde id kde to jde a vrátí id bloku 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public int SearchNextFreeSpace_Up(double start, double length)
        {
            // The double span is widened to cover every unit it touches.
            var mod = TransformDToInt(start, length);
            return SearchNextFreeSpace_Up(mod.Start, mod.Length);
        }

        /// <summary>
        /// Otestuje, jeslti je od zadaného id a urciteja delka v rozsahu prsto od
        /// soucasti a pokud to 0k vrátí JO, když ne najde id kde to jde a vrátí id bloku 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public int SearchNextFreeSpace_Up(int start, int length)
        {
            int index = start;
            if(index < 0)
                index = 0;
            
            while(index < _searchArray.Length) 
            {
                if(_searchArray[index] == CONST_Used) 
                {
                    index++;
                    continue;
                }
                if(IsRangeFree(new sRange(index, length)))
                    return index;
                while (index < _searchArray.Length && _searchArray[index] == CONST_Free)
                {
                    index++;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Otestuje, jeslti je od zadaného id a urciteja delka v rozsahu prsto od
        /// soucasti a pokud to 0k vrátí JO, když ne najde id kde to jde a vrátí id bloku 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public int SearchNextFreeSpace_Down(double start, double length)
        {
            var mod = TransformDToInt(start, length);
            return SearchNextFreeSpace_Down(mod.Start, mod.Length);
        }

        /// <summary>
        /// Otestuje, jeslti je od zadaného id a urciteja delka v rozsahu prsto od
        /// soucasti a pokud to 0k vrátí JO, když ne najde id kde to jde a vrátí id bloku 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public int SearchNextFreeSpace_Down(int start, int length)
        {
            // The search runs downwards from the range end, clamped to the array. The returned
            // value is the highest cell of the free block, not its start.
            int index = start + length - 1;
            if(index >= _searchArray.Length)
                index = _searchArray.Length - 1;
            
            while(index >= 0) 
            {
                if(_searchArray[index] == CONST_Used) 
                {
                    index--;
                    continue;
                }
                if(IsRangeFree(new sRange(index - length + 1, length)))
                    return index;
                while (index >= 0 && _searchArray[index] == CONST_Free)
                {
                    index--;
                }
                index--;
            }
            return -1;
        }

        public static (int Start, int Length) TransformDToInt(double start, double lenght) 
        {
            // The start is floored and the end ceiled, so the whole span is covered. For example,
            // start 2.5 with length 3 gives (2, 4), cells 2-5.
            var len = (int)Math.Ceiling(start + lenght);
            var s = (int)Math.Floor(start);
            return (s, len - s);
        }
    }

    internal struct sRange
    {
        public int Start;
        public int Length;
        /// <summary>
        /// End is inclusive, so Length 1 gives End == Start.
        /// </summary>
        public int End { get => Start + Length - 1;}

        public sRange(int start, int length) 
        {
            Start = start; Length = length;
        }

        public sRange(double start, double length)
        {
            var t = FastRangesLookup.TransformDToInt(start, length);
            Start = t.Start; Length = t.Length;
        }
    }

}
