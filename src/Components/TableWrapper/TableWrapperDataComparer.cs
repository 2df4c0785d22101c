/*
 * Compares table rows by Drive and Path only, so the same path on two drives stays distinct and
 * fields such as Size or Name are ignored.
 */
using System;
using System.Collections.Generic;

namespace Jalveren.Components.TableWrapper
{
    /// <summary>
    /// Two rows are equal when drive and path match.
    /// </summary>
    public class TableWrapperDataComparer : IEqualityComparer<TableWrapperData>
    {
        public bool Equals(TableWrapperData x, TableWrapperData y)
        {
            if (ReferenceEquals(x, y)) return true;
            // A null compared with a non-null is unequal; two nulls already matched by reference
            // above.
            if (x == null || y == null) return false;
            return x.Drive == y.Drive && x.Path == y.Path;
        }

        public int GetHashCode(TableWrapperData obj)
        {
            // Hashes exactly the two fields Equals compares, so equal rows always get equal
            // hashes.
            return HashCode.Combine(obj.Drive, obj.Path);
        }
    }
}
