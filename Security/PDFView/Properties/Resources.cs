/*
 * Fixed English texts for a Save As dialog, and 20x20 images named after the viewer's actions, all
 * exposed as static read-only properties.
 */
using System.Drawing;

namespace PDFView.Properties
{
    /// <summary>The part's resources.</summary>
    internal class Resources
    {
        /// <summary>
        /// Uses FileDialog.Filter's format of description|pattern pairs, here two entries: PDF
        /// files and all files.
        /// </summary>
        internal static string SaveAsFilter { get { return "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*"; } }
        /// <summary>
        /// SaveAsTitle and SaveAsFailedTitle return the same text, so the failure message appears
        /// under the dialog's own title.
        /// </summary>
        internal static string SaveAsTitle { get { return "Save As"; } }
        internal static string SaveAsFailedText { get { return "Could not save the PDF file to the selected location."; } }
        internal static string SaveAsFailedTitle { get { return "Save As"; } }

        // The product's pictures are not supplied: a blank placeholder stands in for each.
        internal static Bitmap ic_setting { get { return new Bitmap(20, 20); } }
        /// <summary>
        /// Each image getter builds a new 20x20 Bitmap on every read, so two reads give two
        /// different objects, and each caller owns the one it gets and may dispose it without
        /// affecting any other.
        /// </summary>
        internal static Bitmap select_pos { get { return new Bitmap(20, 20); } }
        internal static Bitmap text { get { return new Bitmap(20, 20); } }
        internal static Bitmap warn { get { return new Bitmap(20, 20); } }
        internal static Bitmap 书签 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 保存__2_ { get { return new Bitmap(20, 20); } }
        internal static Bitmap 分页_上一页 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 分页_下一页 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 右旋转 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 左旋转 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 打印_反色 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 打开 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 批量 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 放大 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 查找 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 盖章__2_ { get { return new Bitmap(20, 20); } }
        internal static Bitmap 自适应 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 自适应宽度 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 自适应高度 { get { return new Bitmap(20, 20); } }
        internal static Bitmap 验证 { get { return new Bitmap(20, 20); } }
    }
}
