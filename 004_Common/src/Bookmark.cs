/*
 * Holds a row index that the constructor sets and the read-only RowIdx property exposes.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class Bookmark
    {
        int rowIdx = -1;

        public Bookmark(int aRowIdx)
        {
            rowIdx = aRowIdx;
        }

        public int RowIdx { get { return rowIdx; } }
    }
}
