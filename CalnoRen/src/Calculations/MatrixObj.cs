using MathNet.Numerics.LinearAlgebra;
using System;
using System.Runtime.CompilerServices;

namespace CalnoRen.Calculations
{
    /// <summary>
    /// Represents a matrix class (number of rows and columns).
    /// </summary>
    /// <typeparam name="T">Data type the matrix is going to store. Suggested values: double, float or Complex.</typeparam>
    public abstract class MatrixObj<T> : IEquatable<MatrixObj<T>> 
        where T : struct, IEquatable<T>, IFormattable
    {
        /// <summary>
        /// Number of rows in the matrix.
        /// </summary>
        public readonly int NRows;

        /// <summary>
        /// Number of columns in the matrix.
        /// </summary>
        public readonly int NColumns;

        /// <summary>
        /// Type of the matrix.
        /// </summary>
        public readonly Type TypeOf;
        
        /// <summary>
        /// Gets the value in the defined position.
        /// </summary>
        /// <param name="row">Row index position.</param>
        /// <param name="column">Column index position.</param>
        /// <returns>Value of the type defined in MatrixObj.</returns>
        public abstract T At(int row, int column);

        /// <summary>
        /// Sets the value in the defined position.
        /// </summary>
        /// <param name="row">Row index position.</param>
        /// <param name="column">Column index position.</param>
        /// <param name="value">Value to be set.</param>
        public abstract void At(int row, int column, T value);

        /// <summary>
        /// Appends the provided matrix to the right of this matrix.
        /// </summary>
        /// <param name="right">Right submatrix to join to the right of the current matrix.</param>
        /// <returns>A <see cref="MatrixObj{T}"/>.</returns>
        protected abstract MatrixObj<T> AppendMatrixToRight(MatrixObj<T> right);

        /// <summary>
        /// Appends the provided matrix to the bottom of this matrix.
        /// </summary>
        /// <param name="bottom">Bottom submatrix to join under the current matrix.</param>
        /// <returns>A <see cref="MatrixObj{T}"/>.</returns>
        protected abstract MatrixObj<T> AppendMatrixToBottom(MatrixObj<T> bottom);

        /// <summary>
        /// Copies the value. 
        /// </summary>
        /// <param name="target">Target <see cref="MatrixObj{T}"/>.</param>
        protected abstract void CopyToMatrix(MatrixObj<T> target);

        /// <summary>
        /// Copies the value. 
        /// </summary>
        /// <param name="target">Target <see cref="MatrixObj{T}"/>.</param>
        /// <param name="sourceRowIndex">Row index.</param>
        /// <param name="targetRowIndex">Target row index.</param>
        /// <param name="rowCount">Row count.</param>
        /// <param name="sourceColumnIndex">Column index.</param>
        /// <param name="targetColumnIndex">Target column index.</param>
        /// <param name="columnCount">Column value count.</param>
        protected abstract void CopyToMatrix(MatrixObj<T> target, int sourceRowIndex, int targetRowIndex, int rowCount, int sourceColumnIndex, int targetColumnIndex, int columnCount);

        /// <summary>
        /// Returns a submatrix in the range defined by the rows and columns.
        /// </summary>
        /// <param name="sourceRowIndex">Source row index positon.</param>
        /// <param name="rowCount">Number of rows.</param>
        /// <param name="sourceColumnIndex">Source column index positon.</param>
        /// <param name="columnCount">Number of columns.</param>
        /// <returns>A submatrix.</returns>
        public abstract MatrixObj<T> SubMatrix(int sourceRowIndex, int rowCount, int sourceColumnIndex, int columnCount);

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixObj{T}"/> class.
        /// </summary>
        /// <param name="nRows">Number of matrix rows.</param>
        /// <param name="nColumns">Number of matrix columns.</param>
        protected MatrixObj(int nRows, int nColumns)
        {
            // Zero rows or columns are accepted, so an empty matrix is valid; only negative sizes
            // are rejected. TypeOf is always typeof(T).
            if (nRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(nRows));
            }

            if (nColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(nColumns));
            }
            NRows = nRows;
            NColumns = nColumns;
            TypeOf = typeof(T);
        }


        /// <summary>
        /// Gets or sets the value in the defined position.
        /// </summary>
        /// <value>The value in the defined position.</value>
        /// <param name="row">Row index position.</param>
        /// <param name="column">Column index position.</param>
        /// <returns>Value of the type defined in MatrixObj.</returns>
        public T this[int row, int column]
        {
            get
            {
                // The indexer checks bounds before calling the abstract At, so At overrides may
                // assume valid indices; direct At calls get no check from this class.
                ValidateRange(row, column);
                return At(row, column);
            }
            set
            {
                ValidateRange(row, column);
                At(row, column, value);
            }
        }

        /// <summary>
        /// Copies the value. 
        /// </summary>
        /// <param name="target">Target <see cref="MatrixObj{T}"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="target"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">Thrown when the sizes are not matching.</exception>
        public void CopyTo(MatrixObj<T> target)
        {
            // Checks run in a fixed order: null target, element type, same instance, then size.
            // Copying a matrix onto itself returns without calling CopyToMatrix.
            if(target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (!TypeOf.Equals(target.TypeOf))
            {
                throw new ArgumentNullException(Resources.RT_NOT_PARAMETERS_COMPATIBLE);
            }
            if (ReferenceEquals(this, target))
            {
                return;
            }
            // CopyToMatrix is only reached with equal NRows and NColumns, so overrides need not
            // resize or bounds-check the target.
            if(NRows != target.NRows || NColumns != target.NColumns)
            {
                throw new ArgumentException(Resources.RT_MATRIX_DIMENSIONS_NO_ACCEPTABLE);
            }
            CopyToMatrix(target);
        }

        /// <summary>
        /// Append second matrix to the right of this matrix. The number of rows of the provided matrix are required to be equal to the current instance.
        /// </summary>
        /// <param name="right">Right submatrix to join to the right of the current matrix.</param>
        /// <returns>A copy of this matrix with the provided matrix appended to right. The number of rows remains unchanged.</returns>
        public MatrixObj<T> AppendToRight(MatrixObj<T> right)
        {
            // Only the row count is compared; the column counts of the two matrices may differ.
            if(right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }
            if(right.NRows != NRows)
            {
                throw new ArgumentException(Resources.RT_MATRIX_NUMBER_ROWS_NOT_ACCEPTABLE);
            }
            if(!TypeOf.Equals(right.TypeOf))
            {
                throw new ArgumentNullException(Resources.RT_NOT_PARAMETERS_COMPATIBLE);
            }
            return AppendMatrixToRight(right);
        }

        /// <summary>
        /// Append second matrix to the bottom of this matrix. The number of columns of the provided matrix are required to be equal to the current instance.
        /// </summary>
        /// <param name="bottom">Bottom submatrix to join under the current matrix.</param>
        /// <returns>A copy of this matrix with the provided matrix appended to bottom. The number of columns remains unchanged.</returns>
        public MatrixObj<T> AppendToBottom(MatrixObj<T> bottom)
        {
            // Only the column count is compared, so matrices with different row counts can be
            // stacked.
            if (bottom == null)
            {
                throw new ArgumentNullException(nameof(bottom));
            }
            if (bottom.NColumns != NColumns)
            {
                throw new ArgumentException(Resources.RT_MATRIX_NUMBER_COLUMNS_NOT_ACCEPTABLE);
            }
            if (!TypeOf.Equals(bottom.TypeOf))
            {
                throw new ArgumentNullException(Resources.RT_NOT_PARAMETERS_COMPATIBLE);
            }
            return AppendMatrixToBottom(bottom);
        }

        /// <summary>
        /// Copies portions of the current row to a target <see cref="MatrixObj{T}"/>.
        /// </summary>
        /// <param name="target">Target <see cref="MatrixObj{T}"/>.</param>
        /// <param name="sourceRowIndex">Row index.</param>
        /// <param name="targetRowIndex">Target row index.</param>
        /// <param name="rowCount">Row count.</param>
        /// <param name="sourceColumnIndex">Column index.</param>
        /// <param name="targetColumnIndex">Target column index.</param>
        /// <param name="columnCount">Column value count.</param>
        /// <exception cref="ArgumentNullException"><paramref name="target"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">Thrown when the sizes are not matching.</exception>
        /// <exception cref="NotSupportedException">Thrown when <paramref name="target"/> is the current instance.</exception>
        public void CopyTo(MatrixObj<T> target, int sourceRowIndex, int targetRowIndex, int rowCount, int sourceColumnIndex, int targetColumnIndex, int columnCount)
        {
            if(target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            // A zero rowCount or columnCount returns before any type, instance or range check, so
            // such a call succeeds whatever the indices. Negative counts pass here and are
            // rejected by ValidateSubMatrixRange.
            if(rowCount == 0 || columnCount == 0)
            {
                return;
            }
            if (!TypeOf.Equals(target.TypeOf))
            {
                throw new ArgumentNullException(Resources.RT_NOT_PARAMETERS_COMPATIBLE);
            }
            // Copying a range within the same instance is refused even when source and target
            // ranges do not overlap.
            if (ReferenceEquals(this, target))
            {
                throw new NotSupportedException();
            }
            // The ranged CopyToMatrix is only reached with ranges that fit inside both matrices.
            ValidateSubMatrixRange(target, sourceRowIndex, targetRowIndex, rowCount, sourceColumnIndex, targetColumnIndex, columnCount);
            CopyToMatrix(target, sourceRowIndex, targetRowIndex, rowCount, sourceColumnIndex, targetColumnIndex, columnCount);
        }

        /// <summary>
        /// Validates whether or not the defined row and column positions are within the bounds of this matrix.
        /// </summary>
        /// <param name="row">Row index position.</param>
        /// <param name="column">Column index position.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the <paramref name="row"/> or <paramref name="column"/> are not within the boundaries of the current matrix.</exception>
        protected void ValidateRange(int row, int column)
        {
            if (row < 0 || row >= NRows)
            {
                throw new ArgumentOutOfRangeException(nameof(row));
            }
            if (column < 0 || column >= NColumns)
            {
                throw new ArgumentOutOfRangeException(nameof(column));
            }
        }

        /// <summary>
        /// Validates the range of a submatrix.
        /// </summary>
        /// <param name="target">Target <see cref="MatrixObj{T}"/>.</param>
        /// <param name="sourceRowIndex">Row index.</param>
        /// <param name="targetRowIndex">Target row index.</param>
        /// <param name="rowCount">Row count.</param>
        /// <param name="sourceColumnIndex">Column index.</param>
        /// <param name="targetColumnIndex">Target column index.</param>
        /// <param name="columnCount">Column value count.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the positions of the rows and columns are not within the boundaries of the current matrix or
        /// the size of the requested range is not compatible with the size of the matrix.</exception>
        protected void ValidateSubMatrixRange<TU>(MatrixObj<TU> target, int sourceRowIndex, int targetRowIndex, int rowCount, int sourceColumnIndex, int targetColumnIndex, int columnCount)
            where TU : struct, IEquatable<TU>, IFormattable
        {
            // TU lets the bounds be checked against a matrix of another element type. Ranges are
            // end-exclusive: with NRows = 5, sourceRowIndex 3 and rowCount 2 give rowSum 5 and
            // pass, while rowCount 3 gives 6 and throws.
            if (rowCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(rowCount));
            }

            if (columnCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(columnCount));
            }

            // Start indices are checked before the sums, so a bad start is reported under its own
            // name rather than as a count error.
            if (sourceRowIndex >= NRows || sourceRowIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceRowIndex));
            }

            if (sourceColumnIndex >= NColumns || sourceColumnIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceColumnIndex));
            }
            var rowSum = sourceRowIndex + rowCount;
            var columnSum = sourceColumnIndex + columnCount;

            if (rowSum > NRows)
            {
                throw new ArgumentOutOfRangeException(nameof(rowCount));
            }

            if (columnSum > NColumns)
            {
                throw new ArgumentOutOfRangeException(nameof(columnCount));
            }

            // The same rules are applied to the target's dimensions with the same counts, so
            // source and target ranges always have equal size.
            if (targetRowIndex >= target.NRows || targetRowIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetRowIndex));
            }

            if (targetColumnIndex >= target.NColumns || targetColumnIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetColumnIndex));
            }

            rowSum = targetRowIndex + rowCount;
            columnSum = targetColumnIndex + columnCount;

            if (rowSum > target.NRows)
            {
                throw new ArgumentOutOfRangeException(nameof(rowCount));
            }

            if (columnSum > target.NColumns)
            {
                throw new ArgumentOutOfRangeException(nameof(columnCount));
            }
        }


        /// <summary>
        /// Indicates whether the current <see cref="MatrixObj{T}"/> is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns><see langword="true"/> if the current object is equal to the <paramref name="other"/> parameter; otherwise, <see langword="false"/>.</returns>
        public bool Equals(MatrixObj<T> other)
        {
            // Shapes are compared before identity and before the element scan, so matrices of
            // different shape are unequal without reading any element.
            if(other == null)
            {
                return false;
            }
            if(NColumns != other.NColumns || NRows != other.NRows)
            {
                return false;
            }
            if(ReferenceEquals(this, other))
            {
                return true;
            }
            // Elements are compared with T.Equals rather than ==, which for double and float
            // treats two NaN values as equal. Empty matrices of matching shape are equal, since
            // the scan finds nothing.
            return FindFirstDifference(other, (thisval, otherval)=>!thisval.Equals(otherval)) == null;
        }

        /// <summary>
        /// Finds the position of the first elements that meet the criteria defined in <paramref name="func"/>.
        /// </summary>
        /// <typeparam name="TOther">The type used in the second parametet of func, This type is not restricted to T, but it is highly recomended that it is of the same type.</typeparam>
        /// <param name="other"><see cref="MatrixObj{TOther}"/>.</param>
        /// <param name="func">The function to define when two elements currently considered equal are, in fact, different.</param>
        /// <returns>The values found. <see langword="null"/> if there are no discrepancies whwit the given <paramref name="func"/>.</returns>
        /// <example><![CDATA[
        /// matrix1.FindFirstDifference(matrix2, (val1, val2) => !val1.Equals(val2));
        /// ]]></example>
        internal virtual Tuple<int, int, T, TOther> FindFirstDifference<TOther>(MatrixObj<TOther> other, Func<T, TOther, bool> func) where TOther : struct, IEquatable<TOther>, IFormattable
        {
            // Scans row by row, so the result is the first match in row-major order. Indices into
            // other are not checked here; other must be at least as large as this matrix in both
            // dimensions, which the shape check in Equals ensures.
            for (int row = 0; row < NRows; row++)
            {
                for (int column = 0; column < NColumns; column++)
                {
                    var valThis = At(row, column);
                    var valOther = other.At(row, column);
                    if (func(valThis, valOther))
                    {
                        return new Tuple<int, int, T, TOther>(row, column, valThis, valOther);
                    }

                }

            }
            return null;
        }
    }
}
