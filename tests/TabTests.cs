/*
 * Tests the ribbon's contextual-tab helpers for tables, multiline text, viewports, circle sides,
 * undo/redo and underlays against the fresh drawing each RibbonHost instance opens. Most tests
 * pick objects through the implied selection, ask a helper to recalculate or query, then change
 * the drawing and ask again to see the helper follow the change. Several close the document
 * partway through to check what the helpers give with no drawing. Hub messages are read from Sent,
 * which some tests clear first so that only the messages of one call remain.
 */
using System.Linq;
using Xunit;
using ZwRibbonBase;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal;
using ZwColor = ZwSoft.ZwCAD.Colors.Color;
using ZwColorMethod = ZwSoft.ZwCAD.Colors.ColorMethod;

namespace GarreBex.Tests
{
    public class TabTests : RibbonHost
    {
        // A picked table of 5 rows and 3 columns whose data rows 2 and 3 of columns 0 and 1 are picked.
        Table PickTable(out ObjectId id)
        {
            // Rows 2 to 3 by columns 0 to 1 is a block of four cells; the range is set before
            // SetSize, so it must still hold once the table has its 5 by 3 grid.
            Table table = new Table { SubSelection = new CellRange(2, 0, 3, 1) };
            table.SetSize(5, 3);
            // Appending and then selecting makes the table the implied selection, which is where
            // the helpers look for it.
            id = Add(table);
            Select(id);
            return table;
        }

        [Fact]
        public void TableCellTabReadsThePickedCells()
        {
            ObjectId id;
            Table table = PickTable(out id);
            ZwTableCellNet cells = new ZwTableCellNet();
            cells.CalcCurrTableCell();
            Assert.True(cells.IsTableCellValid);
            // Four separate, unmerged cells can be merged, and there is nothing yet to unmerge.
            Assert.True(cells.m_bCanMergeCells);
            Assert.False(cells.m_bCanUnMergeCells);
            Assert.True(cells.m_bCanRowDelete && cells.m_bCanColumnDelete && cells.m_bCanTopInsert && cells.m_bCanRightInsert);
            Assert.True(cells.m_bContentEditable && cells.m_bFormatEditable && cells.m_bCanDataLink);
            Assert.False(cells.m_bIsLockedContent);
            bool exist = false;
            // The ref flag comes back true only when every picked cell has the same alignment;
            // here all four still have the default.
            Assert.Equal(CellAlignment.MiddleCenter, cells.getCellAlignment(ref exist));
            Assert.True(exist);
            Assert.Equal("Data", cells.getTableCellStyleName(ref exist));
            Assert.Equal(ZwTableCellNet.TableCellDataFormat.eGeneral, cells.getTableCellDataFormat());

            // Merging row 2 across columns 0 and 1 leaves the pick partly merged, and the asserts
            // below expect neither merge nor unmerge to be offered then.
            table.MergeCells(new CellRange(2, 0, 2, 1));
            // One locked cell among the four is enough for the pick to report locked content.
            table.SetCellState(2, 0, CellStates.ContentLocked);
            // Giving one cell a different alignment and another a different style means there is
            // no shared value, so the flag is false and the style name is null.
            table.SetAlignment(3, 1, CellAlignment.TopLeft);
            table.SetCellStyle(3, 0, "_HEADER");
            cells.CalcCurrTableCell();
            Assert.True(cells.m_bIsLockedContent);
            Assert.False(cells.m_bCanMergeCells);
            Assert.False(cells.m_bCanUnMergeCells);
            cells.getCellAlignment(ref exist);
            Assert.False(exist);
            Assert.Null(cells.getTableCellStyleName(ref exist));

            // With -1 as the column at both ends, the asserts expect row deletion to be allowed
            // and column deletion not.
            table.SubSelection = new CellRange(2, -1, 3, -1);
            cells.CalcCurrTableCell();
            Assert.True(cells.m_bCanRowDelete);
            Assert.False(cells.m_bCanColumnDelete);

            // A second object in the selection makes the table pick invalid, even though the table
            // is still selected.
            Select(id, Add(new Line()));
            cells.CalcCurrTableCell();
            Assert.False(cells.IsTableCellValid);
        }

        [Fact]
        public void DataFormatIsCommonToThePickedCellsOrNone()
        {
            ObjectId id;
            Table table = PickTable(out id);
            ZwTableCellNet cells = new ZwTableCellNet();
            // All four picked cells get Double with Currency, so they share one format and report
            // eCurrency.
            for (int row = 2; row <= 3; row++)
            {
                for (int column = 0; column <= 1; column++)
                {
                    table.SetDataType(row, column, DataType.Double, UnitType.Currency);
                }
            }
            cells.CalcCurrTableCell();
            Assert.Equal(ZwTableCellNet.TableCellDataFormat.eCurrency, cells.getTableCellDataFormat());
            // Once a single cell differs, there is no common format and the result is eNone.
            table.SetDataType(3, 1, DataType.Long, UnitType.Unitless);
            cells.CalcCurrTableCell();
            Assert.Equal(ZwTableCellNet.TableCellDataFormat.eNone, cells.getTableCellDataFormat());
            // A first cell of unknown type without a unit is a type of its own, not a cell to skip.
            table.SetDataType(3, 1, DataType.Double, UnitType.Currency);
            table.SetDataType(2, 0, DataType.Unknown, UnitType.Unitless);
            cells.CalcCurrTableCell();
            Assert.Equal(ZwTableCellNet.TableCellDataFormat.eNone, cells.getTableCellDataFormat());
        }

        [Fact]
        public void CellStylesListTheTableStylesAndAChoiceRunsTheCellEdit()
        {
            ObjectId id;
            Table table = PickTable(out id);
            // With the drawing's current table style on the table, the list is taken from that
            // style.
            table.TableStyle = Db.Tablestyle;
            ZwTableCellNet cells = new ZwTableCellNet();
            var styles = cells.getTableCellStyleInfoList();
            // The "By Row/Column" choice comes ahead of the style's own cell styles, so index 2 is
            // "Header".
            Assert.Equal(new[] { "By Row/Column", "Title", "Header", "Data" }, styles.Select(s => s.cellStyleName));

            cells.setTableCellStyle(styles[2]);
            // A choice is sent as an EDITTABLECELL command string, which the test reads from the
            // last hub message.
            Assert.Equal("_EDITTABLECELL _Style _editcellStyle Header _Quit", Sent.Last().WParam);
            cells.setTableCellStyle(styles[0]);
            // "By Row/Column" leaves the style name empty, so two spaces come before _Quit.
            Assert.Equal("_EDITTABLECELL _Style _editcellStyle  _Quit", Sent.Last().WParam);
            cells.setTableCellStyle(new ZwTableCellStyleInfo { cellStyleName = "My Style" });
            // The space inside "My Style" becomes a comma, so the command line does not split the
            // name into two tokens.
            Assert.Equal("_EDITTABLECELL _Style _editcellStyle My,Style _Quit", Sent.Last().WParam);

            // With nothing picked, the list is null, not empty.
            Select();
            Assert.Null(cells.getTableCellStyleInfoList());
        }

        [Fact]
        public void BackgroundColorGoesToThePickedCells()
        {
            ObjectId id;
            Table table = PickTable(out id);
            ZwTableCellNet cells = new ZwTableCellNet();
            // Only the picked cells change: (3,1) is picked and gets colour index 1, while row 4
            // lies outside the range and keeps no background.
            cells.setTableCellBGColor(new LayerMetaInfo { zcColor = ZwColor.FromColorIndex(ZwColorMethod.None, 1) });
            Assert.Equal(1, table.BackgroundColor(3, 1).ColorIndex);
            Assert.True(table.BackgroundColor(4, 1).IsNone);
            cells.CalcCurrTableCell();
            Assert.True(cells.BackgroundColorExist);
            Assert.Equal(1, cells.BackgroundColor.ColorIndex);

            // The range now also takes in row 4, which has no background, so the cells share no
            // colour and both getters give no value.
            table.SubSelection = new CellRange(3, 1, 4, 1);
            cells.CalcCurrTableCell();
            Assert.False(cells.BackgroundColorExist);
            Assert.Null(cells.BackgroundColor);
        }

        [Fact]
        public void MtextTabDrivesTheInPlaceEditor()
        {
            // Opens the in-place editor on the text "1/2", which the stack checks below treat as
            // stackable.
            Utils.OpenTextEditor("1/2", true);
            ZwMtextNet mtext = new ZwMtextNet();
            mtext.OnBold();
            Assert.True(mtext.isBold());
            mtext.setTextSize(3.5);
            Assert.Equal(3.5, mtext.textSize());
            mtext.setStyleName("Notes");
            Assert.Equal("Notes", mtext.getStyleName());

            Assert.True(mtext.IsCanStack());
            // setStack(false) leaves nothing to unstack, setStack(true) makes unstacking possible,
            // and an undo brings back the stackable state.
            mtext.setStack(false);
            Assert.False(mtext.IsCanUnStack());
            mtext.setStack(true);
            Assert.True(mtext.IsCanUnStack());
            mtext.setUndo();
            Assert.True(mtext.IsCanStack());
            Assert.True(mtext.isFontOfSHX(mtext.getFontName()));

            // After the drawing closes, the getters fall back to plain values: not bold, size 0,
            // charset 11 and no font list.
            Doc.CloseAndDiscard();
            Assert.False(mtext.isBold());
            Assert.Equal(0.0, mtext.textSize());
            Assert.Equal(11, mtext.getCurrentCharsetType());
            Assert.Null(mtext.getFontsList());
        }

        [Fact]
        public void ViewportLayoutsAreOfferedOnlyInModelSpace()
        {
            ZwViewportNet viewports = new ZwViewportNet();
            Assert.True(viewports.EnableofVpBox());
            // Turning TILEMODE off switches to a layout, where the viewport layout box is
            // disabled; with no drawing it stays disabled.
            Db.TileMode = false;
            Assert.False(viewports.EnableofVpBox());
            Doc.CloseAndDiscard();
            Assert.False(viewports.EnableofVpBox());
        }

        [Fact]
        public void CircleSidesFollowViewres()
        {
            // SetVariable saves the old VIEWRES so that Dispose can put it back; the side count
            // reads the value directly, here 500.
            SetVariable("VIEWRES", 500);
            Assert.Equal(500, new ZwCirclSideNet().GetCurCircleSide());
        }

        [Fact]
        public void UndoAndRedoFollowTheCommandsRunAndReportOnlyChanges()
        {
            ZwRedoUndoNet ribbon = new ZwRedoUndoNet();
            // Setting both states to false first makes the ribbon's known state match the empty
            // history, so the idle pass has nothing to report.
            ribbon.SetUndoEnabled(false);
            ribbon.SetRedoEnabled(false);
            Sent.Clear();
            ZwRedoUndoNet.RedoUndo_Idle();
            Assert.Empty(Sent);

            Doc.StartCommand("LINE");
            Doc.EndCommand(false);
            Doc.StartCommand("CIRCLE");
            Doc.EndCommand(false);
            // The history lists the newest command first, CIRCLE ahead of LINE.
            Assert.Equal(new[] { "CIRCLE", "LINE" }, ribbon.GetUndoHistory().Select(c => c.CommandName));
            ZwRedoUndoNet.RedoUndo_Idle();
            // Undo became possible, so the idle pass sends one state message whose WParam is true.
            Assert.Equal(MsgType.Ribbon_Notify_QueryNewUndoState, Sent.Single().Type);
            Assert.Equal(true, Sent.Single().WParam);
            // Once the ribbon has been told the new state, the next idle pass sends nothing; only
            // changes are reported.
            ribbon.SetUndoEnabled(true);
            Sent.Clear();
            ZwRedoUndoNet.RedoUndo_Idle();
            Assert.Empty(Sent);

            // Running U undoes CIRCLE, which moves it into the redo history and produces one redo
            // state message.
            Doc.StartCommand("U");
            Doc.EndCommand(false);
            Assert.Equal(new[] { "CIRCLE" }, ribbon.GetRedoHistory().Select(c => c.CommandName));
            ZwRedoUndoNet.RedoUndo_Idle();
            Assert.Equal(MsgType.Ribbon_Notify_QueryNewRedoState, Sent.Single().Type);
            ribbon.SetUndoEnabled(false);
        }

        [Fact]
        public void UnderlayPropertiesOfThePickedUnderlays()
        {
            ObjectId first = Add(new UnderlayReference { Contrast = 50, Fade = 10 });
            ObjectId second = Add(new UnderlayReference { Contrast = 70, Fade = 10, IsOn = false });
            ZwDgnNet underlays = new ZwDgnNet();
            Select(first, second);
            // The first underlay's contrast is read as 50, while the equality check sees that 70
            // differs; both fades are 10, so fade is equal.
            Assert.Equal(50, underlays.getContrast());
            Assert.False(underlays.IsContrastEqual());
            Assert.True(underlays.IsFadeEqual());
            // With one underlay on and one off, getIsOn gives true and MultipleOn gives false.
            Assert.True(underlays.getIsOn());
            Assert.False(underlays.MultipleOn);

            Sent.Clear();
            // Setting contrast to 60 for both makes the values equal and sends no hub message.
            underlays.setDgnProperty(ZwDgnNet.UnderlayProperty.PdfContrast, 60);
            Assert.True(underlays.IsContrastEqual());
            Assert.Empty(Sent);
            underlays.setDgnProperty(ZwDgnNet.UnderlayProperty.UnderlayIsOn, 1);
            Assert.True(Open<UnderlayReference>(second).IsOn);
            // Turning the underlays on reaches the second one, which was off, and sends three
            // messages, compared by their integer type values.
            Assert.Equal(new[] { 2001059, 2001060, 2001061 }, Sent.Select(m => (int)m.Type));
        }
    }
}
