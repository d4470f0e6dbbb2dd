/*
 * Holds a plate's column and row counts; only this assembly can construct one, but any code can
 * change the counts afterwards.
 */
namespace RalvaVio.Automation.Library.HxDriverLib.Tools
{
    public class PlateInfo
    {
        /// <summary>
        /// 列
        /// </summary>
        public int Colums { set; get; }
        /// <summary>
        /// 行
        /// </summary>
        public int Rows { set; get; }

        internal PlateInfo(int cols, int rows)
        {
            Colums = cols;
            Rows = rows;
        }
    }
}
