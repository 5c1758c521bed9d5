// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.Internal.Utils): the pick-first
// selection, display names, associative array and underlay properties, and the in-place text
// editor, whose state is kept here. Redrawing and the editor's own dialogs are not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.Internal
{
    public static class Utils
    {
        static readonly Dictionary<ObjectId, Dictionary<int, object>> assocArrays = new Dictionary<ObjectId, Dictionary<int, object>>();

        // The host's part: objects checked out to a long transaction (REFEDIT).
        public static readonly HashSet<ObjectId> LongTransactionIds = new HashSet<ObjectId>();

        public static bool IsObjectsNotInLongTrans(ObjectId id) { return !LongTransactionIds.Contains(id); }

        public static bool IsSelectObjectsInPickFirst() { return GetObjectsInPickFirst().Count > 0; }

        public static List<ObjectId> GetObjectsInPickFirst()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            SelectionSet set = doc == null ? null : doc.Editor.SelectImplied().Value;
            return set == null ? new List<ObjectId>() : set.GetObjectIds().ToList();
        }

        // Redraw and focus belong to the drawing window, which is not rebuilt.
        public static void SynchZcadDisplay() { }
        public static void SetFocusToDwgView() { }
        public static void updateHatchDefLineList(Hatch hatch, bool oldAnnotative, bool newAnnotative) { }

        public static bool IsStartedByOLE() { return false; }

        public static string GetColorDisplayNameForRibbon(Color color)
        {
            string[] names = { "Red", "Yellow", "Green", "Cyan", "Blue", "Magenta", "White" };
            switch (color.ColorMethod)
            {
                case ColorMethod.ByLayer: return "ByLayer";
                case ColorMethod.ByBlock: return "ByBlock";
                case ColorMethod.ByAci: return color.ColorIndex <= 7 ? names[color.ColorIndex - 1] : color.ColorIndex.ToString();
                case ColorMethod.ByColor: return color.Red + "," + color.Green + "," + color.Blue;
                default: return "None";
            }
        }

        public static string GetLinetypeDisplayNameForRibbon(LinetypeTableRecord linetype) { return linetype.Name; }

        // An associative array is a block reference; its properties are kept by number.
        public static bool SetAssocArrayPropertity(ObjectId arrayId, int property, object value)
        {
            if (!arrayId.IsValid || !(arrayId.Open(OpenMode.ForRead) is BlockReference))
            {
                return false;
            }
            if (!assocArrays.ContainsKey(arrayId))
            {
                assocArrays[arrayId] = new Dictionary<int, object>();
            }
            assocArrays[arrayId][property] = value;
            return true;
        }

        public static object GetAssocArrayPropertity(ObjectId arrayId, int property)
        {
            Dictionary<int, object> properties;
            object value;
            return assocArrays.TryGetValue(arrayId, out properties) && properties.TryGetValue(property, out value) ? value : null;
        }

        static UnderlayReference Underlay(ObjectId id)
        {
            return id.IsValid ? id.Open(OpenMode.ForRead) as UnderlayReference : null;
        }

        public static int getContrast(ObjectId id) { return Underlay(id) == null ? 0 : Underlay(id).Contrast; }
        public static int getFade(ObjectId id) { return Underlay(id) == null ? 0 : Underlay(id).Fade; }
        public static bool getIsOn(ObjectId id) { return Underlay(id) != null && Underlay(id).IsOn; }
        public static bool getIsMonochrome(ObjectId id) { return Underlay(id) != null && Underlay(id).Monochrome; }

        // property: 0/4/6 contrast, 1/5/7 fade (DGN/PDF/DWF), 2 on, 3 monochrome.
        public static void setDgnProperty(ObjectId id, int property, int value)
        {
            UnderlayReference underlay = Underlay(id);
            if (underlay == null)
            {
                return;
            }
            if (property == 2)
            {
                underlay.IsOn = value != 0;
            }
            else if (property == 3)
            {
                underlay.Monochrome = value != 0;
            }
            else if (property % 2 == 0)
            {
                underlay.Contrast = value;
            }
            else
            {
                underlay.Fade = value;
            }
        }

        // The in-place text editor: the text being edited and the format at its caret.
        class TextEditor
        {
            public string Text = "", Clipboard = "", Style = "Standard", Font = "txt.shx", ColorName = "ByLayer";
            public bool Selected, Stacked, Bold, Italic, Underlined, Overlined, StrikeThrough, Superscript, Subscript, Annotative, Matching,
                Background, Ruler = true, Spelling = true, AutoCaps, AutoHeight = true, Numbering, NumberingClosed, NumberCapital, AutoList = true, DetectSpace = true;
            public double Size = 2.5, Oblique, XScale = 1, Tracking = 1, LineSpacing = 1;
            public int Attachment = 1, Align, Indent, Editor = 2, CharSet, Transparency, ColumnType, ColumnCount = 1, NumberType = -1;

            public TextEditor Copy() { return (TextEditor)MemberwiseClone(); }
        }

        static TextEditor text = new TextEditor();
        static readonly Stack<TextEditor> undo = new Stack<TextEditor>(), redo = new Stack<TextEditor>();

        // Every change can be undone.
        static void Edit(Action<TextEditor> change)
        {
            undo.Push(text.Copy());
            redo.Clear();
            change(text);
        }

        // The host's part: opens the editor on a text, with all of it selected or none.
        public static void OpenTextEditor(string contents, bool selected)
        {
            text = new TextEditor { Text = contents, Selected = selected };
            undo.Clear();
            redo.Clear();
        }

        static bool IsShx { get { return text.Font.EndsWith(".shx", StringComparison.OrdinalIgnoreCase); } }
        static bool IsSimple { get { return text.Editor == 1; } }

        public static bool IsSelected() { return text.Selected; }
        public static bool IsCanStack() { return text.Selected && !text.Stacked && text.Text.IndexOfAny(new[] { '/', '#', '^' }) >= 0; }
        public static bool IsCanUnStack() { return text.Stacked; }
        public static void SetStack() { Edit(t => t.Stacked = true); }
        public static void SetUnStack() { Edit(t => t.Stacked = false); }
        public static bool canUndo() { return undo.Count > 0; }
        public static bool canRedo() { return redo.Count > 0; }

        public static void setUndo()
        {
            if (undo.Count > 0)
            {
                redo.Push(text);
                text = undo.Pop();
            }
        }

        public static void setRedo()
        {
            if (redo.Count > 0)
            {
                undo.Push(text);
                text = redo.Pop();
            }
        }

        public static bool isBold() { return text.Bold; }
        public static void OnBold() { Edit(t => t.Bold = !t.Bold); }
        public static bool isItalic() { return text.Italic; }
        public static void OnItalic() { Edit(t => t.Italic = !t.Italic); }
        public static bool isUnderlined() { return text.Underlined; }
        public static void setUnderlined(bool value) { Edit(t => t.Underlined = value); }
        public static bool isOverlined() { return text.Overlined; }
        public static void setOverlined(bool value) { Edit(t => t.Overlined = value); }
        public static bool isStrikeThrough() { return text.StrikeThrough; }
        public static void setStrikeThrough(bool value) { Edit(t => t.StrikeThrough = value); }
        public static bool canSuperscriptOrSubscript() { return text.Selected; }
        public static bool isSuperscript() { return text.Superscript; }
        public static bool isSubscript() { return text.Subscript; }
        public static void changeSuperscript() { Edit(t => { t.Superscript = !t.Superscript; t.Subscript = false; }); }
        public static void changeSubscript() { Edit(t => { t.Subscript = !t.Subscript; t.Superscript = false; }); }
        public static double textSize() { return text.Size; }
        public static void setTextSize(double size, int index) { Edit(t => t.Size = size); }
        public static double obliquingAngle() { return text.Oblique; }
        public static void setObliquingAngle(double angle) { Edit(t => t.Oblique = angle); }
        public static double xScale() { return text.XScale; }
        public static void setXScale(double scale) { Edit(t => t.XScale = scale); }
        public static double trackingPercent() { return text.Tracking; }
        public static void setTrackingPercent(double percent) { Edit(t => t.Tracking = percent); }
        public static bool getIsMultipleParagraphs() { return text.Text.Contains("\\P"); }

        public static bool combineParagraphs()
        {
            if (!getIsMultipleParagraphs())
            {
                return false;
            }
            Edit(t => t.Text = t.Text.Replace("\\P", " "));
            return true;
        }

        public static void removeParagraphFormatting() { Edit(t => { t.Align = 0; t.Indent = 0; t.LineSpacing = 1; }); }
        public static void removeCharacterFormatting() { Edit(t => t.Bold = t.Italic = t.Underlined = t.Overlined = t.StrikeThrough = t.Superscript = t.Subscript = false); }
        public static void removeAllFormatting() { removeParagraphFormatting(); removeCharacterFormatting(); }
        public static bool isAnnotative() { return text.Annotative; }
        public static void setAnnotative(bool value) { Edit(t => t.Annotative = value); }
        public static void changeCase(bool upper) { Edit(t => t.Text = upper ? t.Text.ToUpperInvariant() : t.Text.ToLowerInvariant()); }
        public static bool isMatching() { return text.Matching; }
        public static void changeMatchProperties() { text.Matching = !text.Matching; }
        public static string getTextColor() { return text.ColorName; }
        // Colours in this stand-in come from no colour book.
        public static string getTextColorBookName() { return null; }
        public static void setTextColor(Color color, string name) { Edit(t => t.ColorName = string.IsNullOrEmpty(name) ? GetColorDisplayNameForRibbon(color) : name); }
        public static bool isUseLineSpacing() { return text.LineSpacing != 1; }
        public static int getCurrentAttachmentType() { return text.Attachment; }
        public static void changeMtextAttachment(int attachment) { Edit(t => t.Attachment = attachment); }
        public static double getCurrentLineSpacing() { return text.LineSpacing; }
        public static void setParagraphIndent(int index) { Edit(t => t.Indent = index); }
        public static void increaseIndent() { Edit(t => t.Indent++); }
        public static void decreaseIndent() { Edit(t => t.Indent = Math.Max(0, t.Indent - 1)); }

        // 0 degree, 1 plus/minus, 2 diameter; others insert a numbered symbol.
        public static void insertSymbol(int symbolType) { Edit(t => t.Text += symbolType == 0 ? "%%d" : symbolType == 1 ? "%%p" : symbolType == 2 ? "%%c" : "\\U+" + symbolType.ToString("X4")); }
        public static void insertField() { Edit(t => t.Text += "%<\\AcVar Date>%"); }
        public static string getStyleName() { return text.Style; }
        public static void setStyleName(string styleName, int index) { Edit(t => t.Style = styleName); }
        public static string getFontName() { return text.Font; }
        public static void setFont(string fontName) { Edit(t => t.Font = fontName); }

        public static List<string> getFontsList()
        {
            List<string> fonts = new InstalledFontCollection().Families.Select(f => f.Name).ToList();
            fonts.Add("txt.shx");
            return fonts;
        }

        public static void changeBackground() { Edit(t => t.Background = !t.Background); }
        public static int getAlignType() { return text.Align; }
        public static void OnLeftAlign(bool isChecked) { Edit(t => t.Align = isChecked ? 1 : 0); }
        public static void OnCenterAlign(bool isChecked) { Edit(t => t.Align = isChecked ? 2 : 0); }
        public static void OnRightAlign(bool isChecked) { Edit(t => t.Align = isChecked ? 3 : 0); }
        public static void OnJustiFiedAlign(bool isChecked) { Edit(t => t.Align = isChecked ? 4 : 0); }
        public static void OnDistributedAlign(bool isChecked) { Edit(t => t.Align = isChecked ? 5 : 0); }
        public static bool getRulerStatus() { return text.Ruler; }
        public static void doShowRuler() { text.Ruler = !text.Ruler; }

        // The host's import, find-and-replace, paragraph and dictionary dialogs are not rebuilt.
        public static void insertText() { }
        public static void findAndReplace() { }
        public static void OnParagraphDialog() { }
        public static void ChangeSpellingDictionary() { }
        public static void ChangeSpellingRule() { }

        public static void specialPaste(int index) { Edit(t => t.Text += t.Clipboard); }
        public static void textCopy() { text.Clipboard = text.Text; }
        public static void textCut() { Edit(t => { t.Clipboard = t.Text; t.Text = ""; }); }
        public static void textOK() { Application.SetSystemVariable("MtextCreation", 0); }
        public static void setEditor(int index) { text.Editor = index; }
        public static void setCharSet(int index) { Edit(t => t.CharSet = index); }
        public static int getCurrentCharsetType() { return text.CharSet; }
        public static int getTransparencyType() { return text.Transparency; }
        public static void setTransparency(int index) { Edit(t => t.Transparency = index); }
        public static bool isShowToolbar() { return true; }
        public static bool isShowOption() { return true; }
        public static bool isShowWYSIWYG() { return true; }
        public static bool isShowMtextWAI() { return !IsSimple; }
        public static bool isShowExitWAI() { return true; }
        public static bool GetSpellingCheckOn() { return text.Spelling; }
        public static void SetSpellingCheckOn(bool value) { text.Spelling = value; }
        public static bool getAutoCaps() { return text.AutoCaps; }
        public static void setAutoCaps(bool value) { text.AutoCaps = value; }

        public static void OnColumn(int index, bool isFromColumnNumber, bool isFromColumnCombo)
        {
            Edit(t =>
            {
                if (isFromColumnNumber)
                {
                    t.ColumnCount = index;
                }
                else
                {
                    t.ColumnType = index;
                }
            });
        }

        public static int getColumnType() { return text.ColumnType; }
        public static int GetColumnCount() { return text.ColumnCount; }
        public static bool isAutoHeight() { return text.AutoHeight; }
        public static void setNumberingType(int index) { Edit(t => { t.NumberType = index; t.Numbering = index >= 0; t.NumberingClosed = false; }); }
        public static void setNumberingRestart() { Edit(t => t.NumberingClosed = false); }
        public static void setNumberingContinue() { Edit(t => t.NumberingClosed = true); }
        public static bool isAutolistEnabled() { return text.AutoList; }
        public static bool isDetectSpaceEnabled() { return text.DetectSpace; }
        public static bool isNumberingEnabled() { return text.Numbering; }
        public static int getNumberType() { return text.NumberType; }
        public static bool isNumberingClosed() { return text.NumberingClosed; }
        public static void setNumberCapital(bool value) { Edit(t => t.NumberCapital = value); }
        public static bool isNumberCapital() { return text.NumberCapital; }

        // Controls that do not apply: SHX fonts carry their own bold, italic and oblique angle;
        // single-line text has no formatting, paragraphs, numbering or columns.
        public static bool isFontUnless() { return IsShx; }
        public static bool isFontBoldUnless() { return IsShx; }
        public static bool isFontItalicUnless() { return IsShx; }
        public static bool isAngleFactorUnless() { return IsShx; }
        public static bool isTextColorUnless() { return IsSimple; }
        public static bool isTextSizeUnless() { return IsSimple; }
        public static bool isOverlinedUnless() { return IsSimple; }
        public static bool isUnderlinedUnless() { return IsSimple; }
        public static bool isStrikeThroughUnless() { return IsSimple; }
        public static bool isTracingFactorUnless() { return IsSimple; }
        public static bool isWidthFactorUnless() { return IsSimple; }
        public static bool isParagraphIndentUnless() { return IsSimple; }
        public static bool isNumberUnless() { return IsSimple; }
        public static bool IsForbitColumn() { return IsSimple; }
        public static bool isSimpleMtext() { return IsSimple; }
        public static bool isNotDimOrTableType() { return true; }

        public static int CurrentRenderMode()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            return (int)doc.GraphicsManager.GetCurrentZcGsView(Convert.ToInt32(Application.GetSystemVariable("CVPORT"))).Mode;
        }

        public static string getStringWithPrecision(double value)
        {
            return value.ToString("F" + Convert.ToInt32(Application.GetSystemVariable("LUPREC")), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
