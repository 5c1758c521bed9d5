/*
 * Gathers the state of the cells sub-selected in one pre-selected table so editing controls can be
 * enabled and filled, and writes cell style and background color changes back to that table.
 * CalcCurrTableCell opens the table read-only and checks row and column insert and delete
 * permissions. It then runs a fixed chain of private helpers; each reads Table.SubSelection and
 * writes the public flags and values of this object, which the getters later only read. Most
 * helpers walk the selected rectangle and count a cell only when its merge range has a negative
 * top row or left column, or when the cell sits at that range's top-left corner, so each merged
 * block is visited once. The cell style is applied through an _EDITTABLECELL command string and
 * the background color through a write transaction on the implied selection. Because the stored
 * values are a snapshot, CalcCurrTableCell must run again after the selection or table changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ZwRibbonBase;

using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;

using System.Drawing;
using System.Windows;
using System.Windows.Media;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.EditorInput;

namespace GarreBex
{
    public class ZwTableCellNet
    {
        /// <summary>
        /// The merge, unmerge and editability flags are written by CalcCurrTableCell's helpers, and
        /// they keep their previous values whenever a helper returns early on a null table or
        /// range.
        /// </summary>
        public bool m_bCanMergeCells { get; set; }
        public bool m_bCanUnMergeCells { get; set; }
        public bool m_bContentEditable { get; set; }
        public bool m_bFormatEditable { get; set; }

        /// <summary>
        /// Set by IsSingleCell and read by CanMergeCells and IsCanCellManageCellContent, so it must
        /// be computed before both of them.
        /// </summary>
        public bool m_bIsSelectSingleCell { get; set; }
        public bool m_bCanManageContent { get; set; }

        /// <summary>
        /// Data link state from IsCanDataLink: a count of zero allows linking, and a nonzero count
        /// allows downloading changes instead.
        /// </summary>
        public bool m_bCanDataLink { get; set; }
        public int m_nDataLinkCount { get; set; }
        public bool m_bCanDownloadChange { get; set; }

        /// <summary>
        /// Insert flags test the row above the top, the row after the bottom, the column left of
        /// the leftmost and the column after the rightmost selected index.
        /// </summary>
        public bool m_bCanTopInsert { get; set; }
        public bool m_bCanBottomInsert { get; set; }
        public bool m_bCanRowDelete { get; set; }
        public bool m_bCanLeftInsert { get; set; }
        public bool m_bCanRightInsert { get; set; }
        public bool m_bCanColumnDelete { get; set; }

        /// <summary>
        /// True only after CalcCurrTableCell found a single table with a non-null sub-selection and
        /// no exception was thrown; reset to false at the start of every run.
        /// </summary>
        public bool IsTableCellValid { get; set; }

        /// <summary>
        /// Result type of getTableCellDataFormat, which maps the stored data type and unit type to
        /// one of these members; eNone (-1) is returned when no combination matches, including
        /// DataType.Unknown for mixed selections.
        /// </summary>
        public enum TableCellDataFormat
        {
            eNone = -1,
            eAngle,
            eCurrency,
            eData,
            eDecimal,
            eGeneral,
            ePercentage,
            ePoint,
            eText,
            eWhole
        };
        /// <summary>
        /// Holds the alignment of the first counted cell and is meaningful only while
        /// IsCellAlignmentExist is true.
        /// </summary>
        public CellAlignment m_cellAlignment { get; set; }
        public bool IsCellAlignmentExist { get; set; }

        // 单元格内容类型
        public DataType m_cellDataType { get; set; }
        // 单元格单位类型
        public UnitType m_cellUnitType { get; set; }

        //表格单元样式名
        public bool IsTableCellStyleExist { get; set; }
        /// <summary>
        /// Display form of the common cell style of the selection, already passed through
        /// DefaultCellStyleReverseConvert; null when the selected cells disagree.
        /// </summary>
        public string TableCellStyleName { get; set; }

        /// <summary>
        /// Starts with no valid selection, so the getters report nothing until CalcCurrTableCell
        /// succeeds.
        /// </summary>
        public ZwTableCellNet()
        {
            IsTableCellValid = false;
            NeedSetValue = true;
            m_bIsLockedContent = false;
        }

        public bool NeedSetValue { get; set; }
        
        public bool m_bIsLockedContent { get; set; }
        /// <summary>
        /// Tests the ContentLocked bit on the cell with the smaller row and column index of the
        /// sub-selection. Each index is clamped to 0 when negative, so a range with TopRow -1 and
        /// BottomRow 3 tests row 0. The state is cast to int and masked, so any other state bits
        /// set alongside ContentLocked do not affect the result.
        /// </summary>
        public bool IsFirstTableCellContentLocked(Table ent)
        {
            if (null == ent)
            {
                return false;
            }

            CellRange cRange = ent.SubSelection;
            int nRow = (cRange.TopRow <= cRange.BottomRow) ? cRange.TopRow : cRange.BottomRow;
            int nCol = (cRange.LeftColumn <= cRange.RightColumn) ? cRange.LeftColumn : cRange.RightColumn;
            if (nRow < 0)
            {
                nRow = 0;
            }
            if (nCol < 0)
            {
                nCol = 0;
            }
            if (((int)ent.GetCellState(nRow, nCol) & (int)CellStates.ContentLocked) > 0)
            {
                return true;
            }
            return false;
        }

        // 表格单元格背景颜色
        public ZwSoft.ZwCAD.Colors.Color BackgroundColor { get; set; }
        public bool BackgroundColorExist { get; set; }

        /// <summary>
        /// Frees the native preview bitmap and zeroes the handle, so a second call for the same
        /// info returns early instead of releasing it twice.
        /// </summary>
        public void ReleaseBitmap(ZwTableCellStyleInfo info)
        {
            if (null == info || info.cellStylePreviewImageHandle == IntPtr.Zero)
            {
                return;
            }

            ZwSoft.ZwCAD.ApplicationServices.Utilities.ReleaseBitmap(info.cellStylePreviewImageHandle);
            info.cellStylePreviewImageHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Maps the empty name and the reserved names _HEADER, _TITLE and _DATA, compared
        /// case-insensitively, to resource strings for display. Any other name is returned
        /// unchanged, so "_header" yields the same resource string as "_HEADER" while "MyStyle"
        /// stays "MyStyle".
        /// </summary>
        private string DefaultCellStyleReverseConvert(string cellStyleName)
        {
            string displayName = null;
            if (string.IsNullOrEmpty(cellStyleName))
            {
                displayName = SupportResourceUtil.GetString("ID_RB4388");
            }
            else if (string.Compare(cellStyleName, "_HEADER", true) == 0)
            {
                displayName = SupportResourceUtil.GetString("ID_RB4391");
            }
            else if (string.Compare(cellStyleName, "_TITLE", true) == 0)
            {
                displayName = SupportResourceUtil.GetString("ID_RB4390");
            }
            else if (string.Compare(cellStyleName, "_DATA", true) == 0)
            {
                displayName = SupportResourceUtil.GetString("ID_RB4389");
            }
            else
            {
                displayName = cellStyleName;
            }

            return displayName;
        }

        /// <summary>
        /// Reports through bExist whether all selected cells shared one style; the returned name is
        /// the display form, and it is null when bExist is false.
        /// </summary>
        public string getTableCellStyleName(ref bool bExist)
        {
            bExist = this.IsTableCellStyleExist;
            if (!bExist)
            {
                return null;
            }

            return this.TableCellStyleName;
        }

        /// <summary>
        /// 更改单元格格式时需要调用该函数，若不调用，获得的是表格单元格样式名，而不是表格单元样式名
        /// </summary>
        /// <returns></returns>
        public List<ZwTableCellStyleInfo> getTableCellStyleInfoList()
        {
            // Stays null when the pre-selected object cannot be opened as a table. If an exception
            // is caught after the list is created, the entries added so far are still returned.
            List<ZwTableCellStyleInfo> infoList = null;

            ObjectId tableId = ObjectId.Null;
            List<ObjectId> idList;
            // A table is considered only when exactly one object is in the pick-first set;
            // otherwise tableId stays ObjectId.Null.
            if (ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
            {
                idList = ZwSoft.ZwCAD.Internal.Utils.GetObjectsInPickFirst();
                if (idList.Count == 1)
                {
                    tableId = idList.ElementAt(0);
                }
            }

            Table table = null;
            try
            {
                DBObject dbObj = tableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return null;
                }

                table = dbObj as Table;
                if (null == table)
                {
                    // The object was opened but is not a table, so it is closed here; the finally
                    // block only closes objects that were cast to Table.
                    dbObj.Close();
                    return null;
                }

                infoList = new List<ZwTableCellStyleInfo>();

                // The first entry uses the same resource string that
                // DefaultCellStyleReverseConvert returns for an empty name and that
                // setTableCellStyle recognises, so choosing it sends an empty style to the
                // command.
                ZwTableCellStyleInfo tableCellStyleInfo = new ZwTableCellStyleInfo();
                tableCellStyleInfo.cellStyleName = SupportResourceUtil.GetString("ID_RB4388");
                infoList.Add(tableCellStyleInfo);

                ObjectId tableStyleId = table.TableStyle;
                DBObject tableStyleDbObj = tableStyleId.Open(OpenMode.ForRead);
                if (tableStyleDbObj != null)
                {
                    TableStyle tableStyle = tableStyleDbObj as TableStyle;
                    if (tableStyle != null)
                    {
                        // Each cell style name of the table's style is converted to its display
                        // form, so reserved names appear as resource strings in the same form
                        // calcTableCellStyleName stores.
                        foreach (string item in tableStyle.CellStyles)
                        {
                            string displayName = DefaultCellStyleReverseConvert(item);
                            if (!string.IsNullOrEmpty(displayName))
                            {
                                var cellStyleInfo = new ZwTableCellStyleInfo();
                                cellStyleInfo.cellStyleName = displayName;

                                infoList.Add(cellStyleInfo);
                            }
                        }
                    }
                    // The table style is opened separately from the table and closed here; the
                    // table itself is closed in the finally block.
                    tableStyleDbObj.Close();
                }
            }
            catch (System.Exception ex)
            {
            }
            finally
            {
                if (null != table)
                {
                    table.Close();
                }
            }

            return infoList;
        }

        /// <summary>
        /// Applies a style to the selected cells by running a command instead of editing the
        /// database directly; nothing happens without a current drawing or info.
        /// </summary>
        public void setTableCellStyle(ZwTableCellStyleInfo info)
        {
            if (null == info)
            {
                return;
            }

            if (null == ZwDocNet.CurDwg())
            {
                return;
            }

            string cellStyleName = info.cellStyleName;
            // The entry matching the resource string, compared case-insensitively, becomes a lone
            // space, so the command reads "_EDITTABLECELL _Style _editcellStyle  _Quit" with two
            // spaces.
            if (string.Compare(cellStyleName, SupportResourceUtil.GetString("ID_RB4388"), true) == 0)
            {
                cellStyleName = " ";
            }
            else
            {
                if (!string.IsNullOrEmpty(cellStyleName))
                {
                    // Each space in the name becomes a comma and a leading space is added, so "My
                    // Style" produces "_EDITTABLECELL _Style _editcellStyle My,Style _Quit".
                    cellStyleName = cellStyleName.Replace(' ', ',');
                }
                cellStyleName = " " + cellStyleName;
            }

            ZwNetBase.ExecuteCommand("_EDITTABLECELL _Style _editcellStyle" + cellStyleName + " _Quit");
        }

        /// <summary>
        /// Returns how many data link ids the table reports for the whole sub-selection, or 0 when
        /// the table, the range or the collection is null or empty.
        /// </summary>
        private int GetDataLinkCount(Table ent)
        {
            if (null == ent)
            {
                return 0;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return 0;
            }
		
			ObjectIdCollection objIdCollect = ent.GetDataLink(cRange);
			if((objIdCollect == null) || (objIdCollect.Count == 0))
			{
				return 0;
			}
			
			return objIdCollect.Count;
        }

        private void IsCanDataLink(Table ent)
        {
            if (null == ent)
            {
                return;
            }


            // The count is stored as well as the two flags, so callers can show how many links
            // exist.
            m_nDataLinkCount = GetDataLinkCount(ent);
            if (m_nDataLinkCount == 0)
            {
                m_bCanDataLink = true;
                m_bCanDownloadChange = false;
            }
            else
            {
                m_bCanDataLink = false;
                m_bCanDownloadChange = true;
            }
        }

        /// <summary>
        /// Management is allowed only for a single selected cell whose top-left position is
        /// content-editable and holds more than one content. This depends on m_bIsSelectSingleCell
        /// being set by IsSingleCell earlier in the same run.
        /// </summary>
        private void IsCanCellManageCellContent(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (null == cRange)
            {
                return;
            }

            int nRow = cRange.TopRow;
            int nCol = cRange.LeftColumn;

            // 单元格是否可编辑
            bool bContentEditable = ent.IsContentEditable(nRow, nCol);

            // 是否多内容
            bool bMulContext = (ent.GetNumberOfContents(nRow, nCol) > 1);

            if (m_bIsSelectSingleCell && bContentEditable && bMulContext)
            {
                m_bCanManageContent = true;
            }
            else
            {
                m_bCanManageContent = false;
            }
        }

        /// <summary>
        /// Copies CellRange.IsSingleCell for the current sub-selection into m_bIsSelectSingleCell.
        /// </summary>
        private void IsSingleCell(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            m_bIsSelectSingleCell = cRange.IsSingleCell;
        }

        private void CanMergeCells(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            // The cell count depends on which indices are negative. Rows 2..4 with columns 1..2
            // give 3 * 2 = 6. Negative rows with columns 1..3 count 3 from the columns alone. Any
            // other mix leaves nCells at 0, which disables merging.
            int nCells = 0;
            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            if (nRowTopNumber < 0 && nRowBottomNumber < 0 && nColLeftNumber >= 0 && nColRightNumber >= 0)
            {
                nCells = Math.Abs(nColRightNumber - nColLeftNumber) + 1;
            }
            else if (nRowTopNumber >= 0 && nRowBottomNumber >= 0 && nColLeftNumber < 0 && nColRightNumber < 0)
            {
                nCells = Math.Abs(nRowBottomNumber - nRowTopNumber) + 1;
            }
            else if (nRowTopNumber >= 0 && nRowBottomNumber >= 0 && nColLeftNumber >= 0 && nColRightNumber >= 0)
            {
                nCells = Math.Abs(nRowBottomNumber - nRowTopNumber) + 1;
                nCells *= Math.Abs(nColRightNumber - nColLeftNumber) + 1;
            }

            // Merging needs more than one cell and not a single-cell selection, and every counted
            // cell in the rectangle must be content-editable; the first non-editable one ends the
            // scan with false.
            if (nCells > 1 && !m_bIsSelectSingleCell)
            {
                for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
                {
                    for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                    {
                        CellRange cellRange = ent.GetMergeRange(rv, cv);
                        // Counts a cell only if its merge range has a negative top row or left
                        // column, or if it is that range's top-left anchor, so interior cells of a
                        // merged block are not tested again.
                        if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                        {
                            if (!ent.IsContentEditable(rv, cv))
                            {
                                m_bCanMergeCells = false;
                                return;
                            }
                        }
                    }
                }

                m_bCanMergeCells = true;
            }
            else
            {
                m_bCanMergeCells = false;
            }
        }

        /// <summary>
        /// Starts from false and turns true at the first counted cell whose merge range reports
        /// IsMerged and whose content is editable, then stops scanning.
        /// </summary>
        private void CanUnMergeCells(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;

            m_bCanUnMergeCells = false;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        // IsMerged is a nullable bool, so a null result is treated the same as
                        // false.
                        bool? isMerged = cellRange.IsMerged;
                        if (isMerged == true && ent.IsContentEditable(rv, cv))
                        {
                            m_bCanUnMergeCells = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both flags reset to false and become true if any counted cell in the selection is
        /// editable; a single editable cell is enough even when the rest are locked.
        /// </summary>
        private void GetReadOnlyState(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            m_bContentEditable = false;
            m_bFormatEditable = false;

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        if (!m_bContentEditable && ent.IsContentEditable(rv, cv))
                        {
                            m_bContentEditable = true;
                        }

                        if (!m_bFormatEditable && ent.IsFormatEditable(rv, cv))
                        {
                            m_bFormatEditable = true;
                        }

                        // Once both flags are true, the column loop stops; later rows are still
                        // visited but can no longer change either flag.
                        if (m_bContentEditable && m_bFormatEditable)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends in one of three states. With matching colors, BackgroundColorExist is true and the
        /// shared color is stored. With differing colors, BackgroundColorExist is false and the
        /// color is null. When no cell is counted, BackgroundColorExist is true and the color is
        /// null, which getTableCellBGColorInfo reports as the none entry.
        /// </summary>
        private void GetBackgroundColor(Table ent)
        {
            this.BackgroundColor = null;
            this.BackgroundColorExist = false;

            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            bool first = true;

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        if (first)
                        {
                            first = false;

                            // The first counted cell sets the reference color; each later cell is
                            // compared against it with the != operator.
                            this.BackgroundColor = ent.BackgroundColor(rv, cv);
                        }
                        else if (this.BackgroundColor != ent.BackgroundColor(rv, cv))
                        {
                            this.BackgroundColor = null;
                            return;
                        }
                    }
                }
            }

            this.BackgroundColorExist = true;
        }

        /// <summary>
        /// IsCellAlignmentExist ends true only when every counted cell shares the first cell's
        /// alignment. On a mismatch, m_cellAlignment keeps the first cell's value, so callers must
        /// check the flag.
        /// </summary>
        private void GetCellAlignment(Table ent)
        {
            this.IsCellAlignmentExist = false;

            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            bool first = true;

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        if (first)
                        {
                            first = false;

                            this.m_cellAlignment = ent.Alignment(rv, cv);
                            this.IsCellAlignmentExist = true;
                        }
                        else if (this.m_cellAlignment != ent.Alignment(rv, cv))
                        {
                            this.IsCellAlignmentExist = false;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the stored alignment even when Exist comes back false; in that case the value is
        /// only the first cell's alignment.
        /// </summary>
        public CellAlignment getCellAlignment(ref bool Exist)
        {
            Exist = this.IsCellAlignmentExist;
            return m_cellAlignment;
        }

        /// <summary>
        /// Reads the data type of content 0 of each counted cell and leaves the last one read in
        /// m_cellDataType and m_cellUnitType. When cells disagree, the data type is forced to
        /// Unknown. When the range is null, both fields keep their earlier values.
        /// </summary>
        private void calcCellDataTypeAndUnitType(Table ent)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            bool first = true;
            bool sameTheFirst = true;
            DataType firstDataType = DataType.Unknown;
            UnitType firstUnitType = UnitType.Unitless;

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        DataTypeParameter param = ent.GetDataType(rv, cv, 0);
                        m_cellDataType = param.DataType;
                        m_cellUnitType = param.UnitType;
                        // A mismatch is a different data type, or a different unit type for any
                        // type other than Long. For example, Double/Angle against Double/Currency
                        // clears sameTheFirst, while Long/Unitless against Long/Currency does not,
                        // matching getTableCellDataFormat's treatment of every Long as eWhole.
                        if(first || m_cellDataType != firstDataType || (m_cellDataType != DataType.Long && m_cellUnitType != firstUnitType))
                        {
                            if(first)
                            {
                                first = false;
                                firstDataType = m_cellDataType;
                                firstUnitType = m_cellUnitType;
                            }
                            else
                            {
                                sameTheFirst = false;
                            }
                        }

                        if (!sameTheFirst)
                        {
                            break;
                        }
                    }
                }
            }

            // After a mismatch, m_cellUnitType still holds the unit last read and is not reset;
            // only the data type is marked Unknown.
            if(!sameTheFirst)
            {
                m_cellDataType = DataType.Unknown;
            }
        }

        /// <summary>
        /// Stores the common cell style in display form when all counted cells share it, compared
        /// case-insensitively. When no cell is counted, the null name passes through
        /// DefaultCellStyleReverseConvert and becomes the resource string used for an empty name.
        /// </summary>
        private void calcTableCellStyleName(Table ent)
        {
            this.IsTableCellStyleExist = false;
            this.TableCellStyleName = null;

            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;
            if (cRange == null)
            {
                return;
            }

            bool first = true;
            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        if (first)
                        {
                            first = false;

                            this.TableCellStyleName = ent.GetCellStyle(rv, cv);
                        }
                        else if (string.Compare(ent.GetCellStyle(rv, cv), this.TableCellStyleName, true) != 0)
                        {
                            this.IsTableCellStyleExist = false;
                            this.TableCellStyleName = null;
                            return ;
                        }
                    }
                }
            }

            this.IsTableCellStyleExist = true;
            this.TableCellStyleName = DefaultCellStyleReverseConvert(this.TableCellStyleName);
        }

        /// <summary>
        /// The checks run in sequence, and a later match overwrites an earlier one. Only the Long
        /// check ignores the unit, so Long with any unit yields eWhole. Double/Angle yields eAngle.
        /// DataType.Unknown or an unlisted pair stays eNone.
        /// </summary>
        public TableCellDataFormat getTableCellDataFormat()
        {
            TableCellDataFormat format = TableCellDataFormat.eNone;

            // eGeneral
            if (m_cellDataType == DataType.General && m_cellUnitType == UnitType.Unitless)
            {
                format = TableCellDataFormat.eGeneral;
            }

            // ePoint.
            if (m_cellDataType == DataType.Point3d && m_cellUnitType == UnitType.Unitless)
            {
                format = TableCellDataFormat.ePoint;
            }

            // eData
            if (m_cellDataType == DataType.Date && m_cellUnitType == UnitType.Unitless)
            {
                format = TableCellDataFormat.eData;
            }

            // eText
            if (m_cellDataType == DataType.String && m_cellUnitType == UnitType.Unitless)
            {
                format = TableCellDataFormat.eText;
            }

            // eDecimal
            if (m_cellDataType == DataType.Double && m_cellUnitType == UnitType.Unitless)
            {
                format = TableCellDataFormat.eDecimal;
            }

            // eAngle
            if (m_cellDataType == DataType.Double && m_cellUnitType == UnitType.Angle)
            {
                format = TableCellDataFormat.eAngle;
            }

            // eCurrency
            if (m_cellDataType == DataType.Double && m_cellUnitType == UnitType.Currency)
            {
                format = TableCellDataFormat.eCurrency;
            }

            // ePercentage
            if (m_cellDataType == DataType.Double && m_cellUnitType == UnitType.Percentage)
            {
                format = TableCellDataFormat.ePercentage;
            }

            // eWhole
            if (m_cellDataType == DataType.Long)
            {
                format = TableCellDataFormat.eWhole;
            }

            return format;
        }

        /// <summary>
        /// Entry point that refreshes all stored state from the single pre-selected table. It must
        /// run before the getters and again after the selection changes. The table is opened
        /// read-only and always closed in finally.
        /// </summary>
        public void CalcCurrTableCell()
        {
            this.IsTableCellValid = false;

            ObjectId tableId = ObjectId.Null;
            List<ObjectId> idList;
            if (ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
            {
                idList = ZwSoft.ZwCAD.Internal.Utils.GetObjectsInPickFirst();
                if (idList.Count == 1)
                {
                    tableId = idList.ElementAt(0);
                }
            }

            Table table = null;
            try
            {
                DBObject dbObj = tableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return;
                }

                table = dbObj as Table;
                if (null == table)
                {
                    dbObj.Close();
                    return;
                }

                CellRange cRange = table.SubSelection;
                if (cRange != null)
                {
                    this.IsTableCellValid = true;

                    this.m_bCanTopInsert = table.CanInsertRow(cRange.TopRow);
                    // BottomRow + 1 and RightColumn + 1 test insertion after the selection, while
                    // TopRow and LeftColumn test insertion before it.
                    this.m_bCanBottomInsert = table.CanInsertRow(cRange.BottomRow + 1);

                    int nCount = 0;
                    // The delete count is the inclusive span of the selection, for example rows
                    // 2..4 give 3. It falls back to 0 when either index is negative.
                    if (cRange.TopRow < 0 || cRange.BottomRow < 0)
                    {
                        nCount = 0;
                    }
                    else
                    {
                        nCount = Math.Abs(cRange.BottomRow - cRange.TopRow) + 1;
                    }
                    this.m_bCanRowDelete = table.CanDeleteRows(cRange.TopRow, nCount);

                    this.m_bCanLeftInsert = table.CanInsertColumn(cRange.LeftColumn);
                    this.m_bCanRightInsert = table.CanInsertColumn(cRange.RightColumn + 1);

                    if (cRange.LeftColumn < 0 || cRange.RightColumn < 0)
                    {
                        nCount = 0;
                    }
                    else
                    {
                        nCount = Math.Abs(cRange.RightColumn - cRange.LeftColumn) + 1;
                    }
                    this.m_bCanColumnDelete = table.CanDeleteColumns(cRange.LeftColumn, nCount);

                    // 是否只选择一个单元格
                    IsSingleCell(table);

                    // 是否能合并单元格
                    CanMergeCells(table);

                    // 是否能取消合并单元格
                    CanUnMergeCells(table);

                    // 单元格是否只读
                    GetReadOnlyState(table);

                    // 是否能管理单元格内容
                    IsCanCellManageCellContent(table);

                    // 是否能建立数据链接
                    IsCanDataLink(table);

                    // 表格单元格背景色
                    GetBackgroundColor(table);

                    // 内容自右向左、自上而下的第一行是否锁定
                    this.m_bIsLockedContent = IsFirstTableCellContentLocked(table);

                    //  表格单元格对方
                    GetCellAlignment(table);

                    // 计算单元格数据类型和单位类型
                    calcCellDataTypeAndUnitType(table);

                    // 计算表格单元格单元样式名
                    calcTableCellStyleName(table);
                }
            }
            catch (System.Exception ex)
            {
                // Flags assigned before the failing helper keep their new values; only the
                // validity flag is cleared so callers ignore them.
                this.IsTableCellValid = false;
            }
            finally
            {
                if (null != table)
                {
                    table.Close();
                }
            }
        }

        /// <summary>
        /// 获取表格单元格背景色的可选颜色列表
        /// </summary>
        /// <returns></returns>
        public List<LayerMetaInfo> getInitColorInfoForTableCellBGColor()
        {
            // Builds ten entries in this order: the none entry from getColorInfoNone, the entries
            // for indices 256 and 0, and then indices 1 through 7.
            var colorInfoList = new List<LayerMetaInfo>();

            LayerMetaInfo noneInfo = getColorInfoNone();
            colorInfoList.Add(noneInfo);

            colorInfoList.Add(ZwColorNet.GetColorInfoFromIndex(256));
            colorInfoList.Add(ZwColorNet.GetColorInfoFromIndex(0));

            for (short i = 1; i < 8; i++)
            {
                colorInfoList.Add(ZwColorNet.GetColorInfoFromIndex(i));
            }

            return colorInfoList;
        }

        /// <summary>
        /// Starts from the entry for index 257, replaces its name with a resource string, and sets
        /// its swatch to white at the alpha of a color built with ColorMethod.None, so it shows as
        /// a named "none" choice rather than an indexed color.
        /// </summary>
        private LayerMetaInfo getColorInfoNone()
        {
            var info = ZwColorNet.GetColorInfoFromIndex(257);
            info.ColorName = SupportResourceUtil.GetString("ID_RB4387");
            var whiteColor = ZwSoft.ZwCAD.Colors.Color.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 7);
            info.LayerColor = System.Windows.Media.Color.FromArgb(whiteColor.ColorValue.A, 255, 255, 255);

            return info;
        }

        /// <summary>
        /// 从颜色对话框选择颜色后，将该颜色赋给所选表格单元格的背景
        /// </summary>
        public void setTableCellBGColorFromColorDialog()
        {
            if (null == ZwDocNet.CurDwg())
            {
                return;
            }

            ZwSoft.ZwCAD.Colors.Color oldColor = null;
            if (this.BackgroundColor != null && this.BackgroundColor.ColorMethod != ZwSoft.ZwCAD.Colors.ColorMethod.None)
            {
                oldColor = this.BackgroundColor;
            }
            
            ZwSoft.ZwCAD.Colors.Color newColor = null;
            newColor = ZwNetBase.GetColorFromColorDialog(oldColor, true);
            if (null == newColor)
            {
                return;
            }


            var info = ZwColorNet.GetColorInfoFromZcadColor(newColor);
            setTableCellBGColor(info);
        }

        /// <summary>
        /// Uses the state stored by GetBackgroundColor. It returns null when the selection's colors
        /// differ, the none entry for a null color or ColorMethod.None, and otherwise the entry
        /// built from the stored color.
        /// </summary>
        public LayerMetaInfo getTableCellBGColorInfo(ref bool bExist)
        {
            bExist = BackgroundColorExist;
            if (!bExist)
            {
                return null;
            }

            if (this.BackgroundColor == null || this.BackgroundColor.ColorMethod == ZwSoft.ZwCAD.Colors.ColorMethod.None)
            {
                return getColorInfoNone();
            }

            return ZwColorNet.GetColorInfoFromZcadColor(this.BackgroundColor);
        }

        /// <summary>
        /// Applies the color to each counted cell of the sub-selection, so a merged block is set
        /// once through its anchor cell. The table must already be open for write.
        /// </summary>
        private void setTableCellBGColor(Table ent, ZwSoft.ZwCAD.Colors.Color color)
        {
            if (null == ent)
            {
                return;
            }

            CellRange cRange = ent.SubSelection;

            int nRowTopNumber = cRange.TopRow;
            int nRowBottomNumber = cRange.BottomRow;
            int nColLeftNumber = cRange.LeftColumn;
            int nColRightNumber = cRange.RightColumn;
            for (int rv = nRowTopNumber; rv <= nRowBottomNumber; rv++)
            {
                for (int cv = nColLeftNumber; cv <= nColRightNumber; cv++)
                {
                    CellRange cellRange = ent.GetMergeRange(rv, cv);
                    if (cellRange.TopRow < 0 || cellRange.LeftColumn < 0 || (rv == cellRange.TopRow && cv == cellRange.LeftColumn))
                    {
                        ent.SetBackgroundColor(rv, cv, color);
                    }
                }
            }
        }

        /// <summary>
        /// Writes happen while the document lock is held and inside one transaction; any exception
        /// aborts the transaction so no cell changes remain.
        /// </summary>
        public void setTableCellBGColor(LayerMetaInfo info)
        {
            if (null == ZwDocNet.CurDwg())
            {
                return;
            }

            if (null == info || (null == info.zcColor as ZwSoft.ZwCAD.Colors.Color))
            {
                return;
            }

            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return;
            }

            using (doc.LockDocument())
            {
                using (Transaction Tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int nLockNumber = 0;
                            int nLockCellNumber = 0;

                            // Locked objects and objects on locked layers are removed from the
                            // selection first, and one message reports both counts. After that,
                            // the table is changed only if exactly one object remains.
                            ZwDocNet.RemoveLockedObjects(Tr, ref nLockNumber);
                            ZwDocNet.RemoveObjectsOnLockedLayer(Tr, ref nLockCellNumber);
                            ZwDocNet.ExcludeObjectMessageBox(nLockNumber, nLockCellNumber);

                            ObjectId[] objectIds = ZwDocNet.ImpliedSelection.GetObjectIds();
                            if (objectIds.Length == 1)
                            {
                                ObjectId objId = objectIds[0];
                                // Objects taking part in a long transaction are skipped, and the
                                // transaction still commits with no changes.
                                if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(objId))
                                {
                                    Table table = Tr.GetObject(objId, OpenMode.ForWrite) as Table;
                                    if (table != null)
                                    {
                                        this.setTableCellBGColor(table, info.zcColor as ZwSoft.ZwCAD.Colors.Color);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst();
                        }
                        
                        // The commit is followed by a display sync so the new cell colors appear
                        // in the drawing.
                        Tr.Commit();
                        ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        Tr.Abort();
                    }
                }
            }
        }
    }
}
