/*
 * Stores a matrix as per-row runs of ascending column indices and values, with RowPointers marking
 * where each run starts. Find binary-searches one row's run and returns either the match or the
 * insert position. At reads through Find, and its setter overwrites, inserts or removes an entry,
 * shifting every later row pointer by one. Writing default(T) removes an entry, so only
 * non-default values are stored. Appending, copying to another sparse matrix and SubMatrix walk
 * the stored entries with NonZeros and write them through At.
 */
using System;
using System.Collections.Generic;

namespace CalnoRen.Calculations
{
    /// <summary>
    /// Matrix in compressed-row form: the non-zero values of row i are at positions
    /// RowPointers[i] to RowPointers[i + 1] - 1 of <see cref="ColumnIndices"/> and Values, with
    /// ascending column indices.
    /// </summary>
    public class SparseMatrix<T> : MatrixObj<T>
        where T : struct, IEquatable<T>, IFormattable
    {
        private readonly List<int> columnIndices = new List<int>();
        private readonly List<T> values = new List<T>();

        public SparseMatrix(int nRows, int nColumns) : base(nRows, nColumns)
        {
            // Holds nRows + 1 zeros: every row starts empty, and the last entry holds the total
            // stored count.
            RowPointers = new int[nRows + 1];
        }

        /// <summary>Start of each row in the column index and value lists; the last entry is the count.</summary>
        public int[] RowPointers { get; }

        /// <summary>Column index of each stored value.</summary>
        public IReadOnlyList<int> ColumnIndices => columnIndices;

        /// <summary>The stored values.</summary>
        public IReadOnlyList<T> Values => values;

        /// <summary>
        /// Searches positions RowPointers[row] to RowPointers[row+1]-1. When the column is absent,
        /// lo is where it must go to keep the row ascending; with columns 2, 5 and 9, column 6 gets
        /// the position of 9.
        /// </summary>
        private int Find(int row, int column, out bool found)
        {
            int lo = RowPointers[row], hi = RowPointers[row + 1] - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int c = columnIndices[mid];
                if (c == column) { found = true; return mid; }
                if (c < column) lo = mid + 1; else hi = mid - 1;
            }
            found = false;
            return lo;
        }

        public override T At(int row, int column)
        {
            int k = Find(row, column, out bool found);
            // Absent entries read as default(T).
            return found ? values[k] : default(T);
        }

        public override void At(int row, int column, T value)
        {
            int k = Find(row, column, out bool found);
            bool zero = value.Equals(default(T));
            if (found)
            {
                if (!zero) { values[k] = value; return; }
                columnIndices.RemoveAt(k);
                values.RemoveAt(k);
                // Removing one entry lowers the start of every later row and the final count by
                // one, so r runs up to NRows.
                for (int r = row + 1; r <= NRows; r++) RowPointers[r]--;
            }
            else if (!zero)
            {
                columnIndices.Insert(k, column);
                values.Insert(k, value);
                // Inserting raises every later row start and the final count by one.
                for (int r = row + 1; r <= NRows; r++) RowPointers[r]++;
            }
        }

        private IEnumerable<Tuple<int, int, T>> NonZeros()
        {
            for (int r = 0; r < NRows; r++)
                for (int k = RowPointers[r]; k < RowPointers[r + 1]; k++)
                    yield return Tuple.Create(r, columnIndices[k], values[k]);
        }

        protected override MatrixObj<T> AppendMatrixToRight(MatrixObj<T> right)
        {
            var m = new SparseMatrix<T>(NRows, NColumns + right.NColumns);
            foreach (var v in NonZeros())
                m.At(v.Item1, v.Item2, v.Item3);
            right.CopyTo(m, 0, 0, right.NRows, 0, NColumns, right.NColumns);
            return m;
        }

        protected override MatrixObj<T> AppendMatrixToBottom(MatrixObj<T> bottom)
        {
            var m = new SparseMatrix<T>(NRows + bottom.NRows, NColumns);
            foreach (var v in NonZeros())
                m.At(v.Item1, v.Item2, v.Item3);
            // The bottom matrix lands in rows NRows onward.
            bottom.CopyTo(m, 0, NRows, bottom.NRows, 0, 0, NColumns);
            return m;
        }

        protected override void CopyToMatrix(MatrixObj<T> target)
        {
            // Between sparse matrices, the three arrays are copied directly. Array.Copy needs the
            // target's RowPointers to be at least this long.
            if (target is SparseMatrix<T> s)
            {
                s.columnIndices.Clear();
                s.values.Clear();
                s.columnIndices.AddRange(columnIndices);
                s.values.AddRange(values);
                Array.Copy(RowPointers, s.RowPointers, RowPointers.Length);
                return;
            }
            // Other targets get every cell, zeros included, written through At.
            for (int r = 0; r < NRows; r++)
                for (int c = 0; c < NColumns; c++)
                    target.At(r, c, At(r, c));
        }

        protected override void CopyToMatrix(MatrixObj<T> target, int sourceRowIndex, int targetRowIndex, int rowCount, int sourceColumnIndex, int targetColumnIndex, int columnCount)
        {
            // Each cell is read through At, so each one costs a binary search.
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < columnCount; c++)
                    target.At(targetRowIndex + r, targetColumnIndex + c, At(sourceRowIndex + r, sourceColumnIndex + c));
        }

        public override MatrixObj<T> SubMatrix(int sourceRowIndex, int rowCount, int sourceColumnIndex, int columnCount)
        {
            var m = new SparseMatrix<T>(rowCount, columnCount);
            foreach (var v in NonZeros())
            {
                // Keeps only entries inside the window and shifts them to start at row 0, column
                // 0.
                if (v.Item1 >= sourceRowIndex && v.Item1 < sourceRowIndex + rowCount && v.Item2 >= sourceColumnIndex && v.Item2 < sourceColumnIndex + columnCount)
                    m.At(v.Item1 - sourceRowIndex, v.Item2 - sourceColumnIndex, v.Item3);
            }
            return m;
        }
    }
}
