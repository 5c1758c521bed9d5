/*
 * Exposes text-formatting and editor actions to a UI layer. Nearly every call is forwarded to a
 * static method of ZwSoft.ZwCAD.Internal.Utils, but only after ZwDocNet.CurDwg() returns a
 * drawing. With no drawing, queries return a fixed fallback (false, 0, 0.0, an empty string, null,
 * -1 or 11, depending on the method) and commands do nothing, so Utils is never reached. Only the
 * colour dialog, the stack toggle and the SHX name test add logic of their own. Three public
 * fields carry state between calls: textStyleIndex and textSizeIndex are handed to the style and
 * size setters, and textColorName, filled by the colour dialog, is handed to setTextColor.
 */
using System;
using System.Collections.Generic;
using ZwRibbonBase;

namespace GarreBex
{
    /// <summary>
    /// Holds no reference to a document. Every method looks up the drawing again through
    /// ZwDocNet.CurDwg(), so each answer reflects whatever drawing is current at the moment of that
    /// call.
    /// </summary>
    public class ZwMtextNet
    {
        public bool NeedSetValue { get; set; }

        /// <summary>
        /// Handed unchanged to Utils.setStyleName by setStyleName. No method here writes it after
        /// the constructor, so a caller that needs a value other than 0 must set it before calling
        /// setStyleName.
        /// </summary>
        public int textStyleIndex { get; set; }

        /// <summary>
        /// Handed unchanged to Utils.setTextSize together with the size argument. As with
        /// textStyleIndex, this class only initialises it, so the caller stores the index before
        /// calling setTextSize.
        /// </summary>
        public int textSizeIndex { get; set; }

        /// <summary>
        /// Holds the name from the last successful SetColorFromColorDialog. setTextColor sends this
        /// field rather than a name taken from its LayerMetaInfo argument.
        /// </summary>
        public string textColorName { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ZwMtextNet() 
        { 
            NeedSetValue = false;

            // Both indexes start at 0 and the colour name starts empty. Until
            // SetColorFromColorDialog succeeds, setTextColor therefore sends an empty name
            // alongside the colour.
            textStyleIndex = 0;
            textSizeIndex = 0;
            textColorName = string.Empty;
        }

        //字体颜色
        /// <summary>
        ///获取颜色
        /// </summary>
        public LayerMetaInfo SetColorFromColorDialog()
        {
            // Checked first, so with no drawing the dialog never opens, null is returned and
            // textColorName keeps its previous value.
            if (null == ZwDocNet.CurDwg()) { return null; }
            ZwSoft.ZwCAD.Colors.Color zcColor = null;
            // The active document is fetched separately because its Database.Cecolor supplies the
            // colour the dialog starts from. A null document also ends the method with null.
            var doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc) { return null; }
            // The second argument is passed as true. A null colour from the dialog helper ends the
            // method without touching textColorName.
            zcColor = ZwNetBase.GetColorFromColorDialog(doc.Database.Cecolor, true);
            if (null == zcColor) { return null; }

            // The colour is converted to a LayerMetaInfo. textColorName is overwritten only after
            // this conversion yields non-null info, so any of the four early returns leaves the
            // previously chosen name in place.
            var info = ZwColorNet.GetColorInfoFromZcadColor(zcColor);
            if (null == info) { return null; }
            textColorName = info.ColorName;
            // The returned info is the type setTextColor accepts. Passing it straight back there
            // sends its colour together with the name just stored.
            return info;
        }

        //堆叠
        /// <summary>
        /// 设置堆叠或取消堆叠
        /// </summary>
        /// <param name="bValue">true:堆叠 false:取消堆叠</param>
        public void setStack(bool bValue)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Stacking needs both bValue and a true IsCanStack(). The return after SetStack keeps
            // the unstack branch from also running. Example: bValue true with IsCanStack() false
            // falls through, the second test then fails on !bValue, and nothing changes.
            if (bValue && IsCanStack())
            {
                ZwSoft.ZwCAD.Internal.Utils.SetStack();
                return;
            }

            // Unstacking runs only for bValue false with IsCanUnStack() true. Each IsCan* helper
            // repeats the drawing check, so the guard above is evaluated more than once per call.
            if (!bValue && IsCanUnStack())
            {
                ZwSoft.ZwCAD.Internal.Utils.SetUnStack();
            }
        }

        /// <summary>
        /// Returns false both when no drawing is open and when Utils reports false, so callers
        /// cannot tell those two cases apart.
        /// </summary>
        public bool IsSelected()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.IsSelected();
        }

        public bool IsCanStack()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.IsCanStack();
        }

        public bool IsCanUnStack()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.IsCanUnStack();
        }
        //回退
        public bool canUndo()
        {
            // The undo and redo queries are separate from their commands.
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.canUndo();
        }

        /// <summary>
        /// setUndo does not consult canUndo, so a caller that wants to skip an unavailable undo
        /// must ask canUndo first; setRedo and canRedo work the same way.
        /// </summary>
        public void setUndo()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setUndo();
        }

        public bool canRedo()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.canRedo();
        }

        public void setRedo()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setRedo();
        }
        //设置加粗
        /// <summary>
        /// 是否粗体
        /// </summary>
        /// <returns>粗体状态</returns>
        public bool isBold()
        {
            // With no drawing, this and the other bool style queries answer false, so a toggle
            // bound to them shows "off".
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isBold();
        }

        /// <summary>
        /// 设置文字粗体
        /// </summary>
        public void OnBold()
        {
            // Takes no argument, unlike setUnderlined and the other line setters. Whether bold is
            // switched on or toggled is decided entirely inside Utils.OnBold.
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnBold();
        }

        //设置斜体
        public bool isItalic()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isItalic();
        }

        public void OnItalic()
        {
            // Like OnBold, passes no state. The result depends only on Utils.OnItalic and the
            // current editor selection it sees.
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnItalic();
        }

        //下划线
        public bool isUnderlined()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isUnderlined();
        }

        public void setUnderlined(bool type)
        {
            // The flag goes straight to Utils.setUnderlined. This method does not check
            // isUnderlined() or isUnderlinedUnless() first.
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setUnderlined(type);
        }

        //上划线
        public bool isOverlined()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isOverlined();
        }

        public void setOverlined(bool type)
        {
            // Same pass-through as setUnderlined. Any gating on isOverlinedUnless() is left to the
            // caller.
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setOverlined(type);
        }

        //删除线
        public bool isStrikeThough()
        {
            // The method is named isStrikeThough but forwards to Utils.isStrikeThrough. Callers
            // must use the name exactly as declared here.
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isStrikeThrough();
        }

        public void setStrikeThrough(bool type)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setStrikeThrough(type);
        }

        //上下标
        public bool canSuperscriptOrSubscript()
        {
            // A standalone query. changeSuperscript and changeSubscript below do not call it, so a
            // caller that wants gating checks it first.
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.canSuperscriptOrSubscript();
        }

        public bool isSuperscript()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isSuperscript();
        }

        public bool isSubscript()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isSubscript();
        }

        public void changeSuperscript()
        {
            // Forwards without arguments. Reading the new state afterwards requires
            // isSuperscript().
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.changeSuperscript();
        }

        public void changeSubscript()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.changeSubscript();
        }
        //文字大小
        /// <summary>
        /// 文字大小
        /// </summary>
        public double textSize()
        {
            // 0.0 doubles as the no-drawing answer, so a zero size here does not by itself mean
            // the text has zero height.
            if (null == ZwDocNet.CurDwg()) { return 0.0; }
            return ZwSoft.ZwCAD.Internal.Utils.textSize();
        }

        /// <summary>
        /// 设置文字大小
        /// </summary>
        public void setTextSize(double textSize)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Sends both the size argument and the textSizeIndex field. If the caller never set
            // the index, 0 is sent.
            ZwSoft.ZwCAD.Internal.Utils.setTextSize(textSize, textSizeIndex);
        }
        //倾斜角度
        public double obliqueAngle()
        {
            if (null == ZwDocNet.CurDwg()) { return 0.0; }
            // The getter is named obliqueAngle but forwards to Utils.obliquingAngle, matching the
            // setter name setObliquingAngle below.
            return ZwSoft.ZwCAD.Internal.Utils.obliquingAngle();
        }

        public void setObliquingAngle(double obliquingAngle)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The angle passes through unchanged. This class applies no range check or unit
            // conversion.
            ZwSoft.ZwCAD.Internal.Utils.setObliquingAngle(obliquingAngle);
        }

        //宽度比例
        public double xScale()
        {
            // Returns 0.0 when no drawing is open, a value that also stands for the no-drawing
            // case.
            if (null == ZwDocNet.CurDwg()) { return 0.0; }
            return ZwSoft.ZwCAD.Internal.Utils.xScale();
        }

        public void setXScale(double xScale)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The value passes through without validation. A zero or negative scale reaches Utils
            // as given.
            ZwSoft.ZwCAD.Internal.Utils.setXScale(xScale);
        }
        //字跟比
        public double trackingPercent()
        {
            if (null == ZwDocNet.CurDwg()) { return 0.0; }
            // The getter and the setter below use the same double scale, with no conversion in
            // this class.
            return ZwSoft.ZwCAD.Internal.Utils.trackingPercent();
        }

        public void setTrackingPercent(double trPercent)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setTrackingPercent(trPercent);
        }
        //格式 
        /// <summary>
        /// 是否多段，也就是判断EditBox中的CaretIndex后面有没回车符号
        /// </summary>
        /// <returns>多段状态</returns>
        public bool getIsMultipleParagraphs()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // The answer comes only from Utils. With no drawing it is false, the same as a single
            // paragraph.
            return ZwSoft.ZwCAD.Internal.Utils.getIsMultipleParagraphs();
        }

        /// <summary>
        /// 段落合并
        /// </summary>
        /// <returns>段落合并状态</returns>
        public bool combineParagraphs()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Returns the bool from Utils. False also covers the no-drawing case, so a false
            // result is not a reliable sign that nothing was merged.
            return ZwSoft.ZwCAD.Internal.Utils.combineParagraphs();
        }

        /// <summary>
        /// 清除所选文字的段落格式
        /// </summary>
        public void removeParagraphFormatting()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The three remove*Formatting commands each forward without arguments. Which text they
            // act on is determined inside Utils.
            ZwSoft.ZwCAD.Internal.Utils.removeParagraphFormatting();
        }

        /// <summary>
        /// 清除所选文字的字符格式
        /// </summary>
        public void removeCharacterFormatting()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.removeCharacterFormatting();
        }

        /// <summary>
        /// 清除所选文字的段落和字符格式
        /// </summary>
        public void removeAllFormatting()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.removeAllFormatting();
        }

        //标注
        public bool isAnnotative()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // false with no drawing, the same as a non-annotative answer.
            return ZwSoft.ZwCAD.Internal.Utils.isAnnotative();
        }

        public void setAnnotative(bool bIsChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The checked state passes straight to Utils. This class does not re-read isAnnotative
            // afterwards.
            ZwSoft.ZwCAD.Internal.Utils.setAnnotative(bIsChecked);
        }

        /// <summary>
        /// 字符变换
        /// </summary>
        /// <param name="caseType">true:大写 false:小写</param>
        public void changeCase(bool caseType)
        {
            if (null == ZwDocNet.CurDwg()) { return; }

            // The bool chooses the direction described in the summary. No other state of this
            // class is involved.
            ZwSoft.ZwCAD.Internal.Utils.changeCase(caseType);
        }

        //字符匹配
        public bool isMatching()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Query half of the match-properties pair. changeMatchProperties below does not
            // consult it.
            return ZwSoft.ZwCAD.Internal.Utils.isMatching();
        }

        public void changeMatchProperties()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.changeMatchProperties();
        }

        //颜色
        public string getTextColor()
        {
            // Returns string.Empty with no drawing, whereas getTextColorBookName below returns
            // null in the same case, so code reading both must handle both empty and null.
            if (null == ZwDocNet.CurDwg()) { return string.Empty; }
            return ZwSoft.ZwCAD.Internal.Utils.getTextColor();
        }

        public string getTextColorBookName()
        {
            // null, not an empty string, is the no-drawing value here.
            if (null == ZwDocNet.CurDwg()) { return null; }
            return ZwSoft.ZwCAD.Internal.Utils.getTextColorBookName();
        }

        public void setTextColor(LayerMetaInfo info)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            if (null == info) { return; }
            // Returns without change when info is null or its zcColor is not a
            // ZwSoft.ZwCAD.Colors.Color. After this test the as cast below cannot yield null.
            if (!(info.zcColor is ZwSoft.ZwCAD.Colors.Color)) { return; }
            // The name sent is the textColorName field, so a LayerMetaInfo obtained elsewhere is
            // applied with the name of the last dialog choice, or an empty name if there was none.
            ZwSoft.ZwCAD.Internal.Utils.setTextColor((info.zcColor as ZwSoft.ZwCAD.Colors.Color), textColorName);
        }

        /// <summary>
        /// 是否依据行距
        /// </summary>
        /// <returns>是否行距状态</returns>
        public bool isUseLineSpacing()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isUseLineSpacing();
        }

        /// <summary>
        /// 对齐类型
        /// </summary>
        /// <returns>获得当当前文字的对齐类型</returns>
        public int getCurrentAttachmentType()
        {
            // Returns 0 when no drawing is open, a value that also stands for the no-drawing case.
            if (null == ZwDocNet.CurDwg()) { return 0; }
            return ZwSoft.ZwCAD.Internal.Utils.getCurrentAttachmentType();
        }

        public void setJustification(int attachment)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Forwards the int unchanged to Utils.changeMtextAttachment. No range check is made
            // here.
            ZwSoft.ZwCAD.Internal.Utils.changeMtextAttachment(attachment);
        }

        /// <summary>
        /// 获取行距
        /// </summary>
        /// <returns>行距数值</returns>
        public double getCurrentLineSpacing()
        {
            // Returns 0.0 when no drawing is open.
            if (null == ZwDocNet.CurDwg()) { return 0.0; }
            return ZwSoft.ZwCAD.Internal.Utils.getCurrentLineSpacing();
        }

        /// <summary>
        /// 设置段落缩进
        /// </summary>
        /// <param name="index">段落类型</param>
        public void setParagraphIndent(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The index passes through unchanged. increaseIndent and decreaseIndent below take no
            // index at all.
            ZwSoft.ZwCAD.Internal.Utils.setParagraphIndent(index);
        }

        /// <summary>
        /// 插入字符
        /// </summary>
        /// <param name="symbolType">字符类型</param>
        public void insertSymbol(int symbolType)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The symbol code passes through unchanged and is interpreted only by Utils.
            ZwSoft.ZwCAD.Internal.Utils.insertSymbol(symbolType);
        }
        /// <summary>
        /// 获得当前字体样式
        /// </summary>
        public string getStyleName()
        {
            if (null == ZwDocNet.CurDwg()) { return string.Empty; }
            return ZwSoft.ZwCAD.Internal.Utils.getStyleName();
        }

        /// <summary>
        /// 设置字体样式
        /// </summary>
        /// <param name="styleName">文字样式名称</param>
        public void setStyleName(string styleName)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Sends the textStyleIndex field along with the name. The index is not derived from
            // styleName here, so the caller keeps the two consistent.
            ZwSoft.ZwCAD.Internal.Utils.setStyleName(styleName, textStyleIndex);
        }

        /// <summary>
        /// 获取字体列表
        /// </summary>
        public List<string> getFontsList()
        {
            // Returns null rather than an empty list when no drawing is open, so callers must
            // null-check before iterating.
            if (null == ZwDocNet.CurDwg()) { return null;}
            return ZwSoft.ZwCAD.Internal.Utils.getFontsList();
        }


        public bool isFontOfSHX(string fontName)
        {
            // The drawing check comes first, so even "abc.shx" yields false with no drawing open.
            if (null == ZwDocNet.CurDwg()) { return false; }
            // A plain substring test done here, without Utils, matching only all-upper or
            // all-lower case. For example, "abc.shx" and "ABC.SHX" give true, "abc.Shx" gives
            // false and "SHXabc" gives true. A null fontName throws NullReferenceException at this
            // line.
            if (fontName.Contains("SHX") || fontName.Contains("shx")) { return true; }
            return false;
        }

        /// <summary>
        /// 获得字体名称
        /// </summary>
        public string getFontName()
        {
            if (null == ZwDocNet.CurDwg()) { return string.Empty; }
            // Returns string.Empty with no drawing. setFont below takes the name as given, with no
            // check against getFontsList.
            return ZwSoft.ZwCAD.Internal.Utils.getFontName();
        }

        /// <summary>
        /// 设置字体
        /// </summary>
        /// <param name="fontName">字体名称</param>
        public void setFont(string fontName)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setFont(fontName);
        }

        /// <summary>
        /// 屏蔽背景
        /// </summary>
        public void changeBackground()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Takes no argument, so whether the background is switched on or toggled is decided
            // inside Utils.
            ZwSoft.ZwCAD.Internal.Utils.changeBackground();
        }

        public int getAlignType()
        {
            if (null == ZwDocNet.CurDwg()) { return 0; }
            // Returns 0 when no drawing is open, so the no-drawing case reads as whatever
            // alignment 0 denotes in Utils.
            return ZwSoft.ZwCAD.Internal.Utils.getAlignType();
        }

        /// <summary>
        /// 左对齐
        /// </summary>
        /// <param name="isChecked">是否选择状态</param>
        public void OnLeftAlign(bool isChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Each alignment command passes its isChecked flag through unchanged. None of them
            // clears the other alignments in this class.
            ZwSoft.ZwCAD.Internal.Utils.OnLeftAlign(isChecked);
        }
        //居中对齐
        /// <summary>
        /// 居中对齐
        /// </summary>
        /// <param name="isChecked">是否选择状态</param>
        public void OnCenterAlign(bool isChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnCenterAlign(isChecked);
        }
        //右对齐
        /// <summary>
        /// 右对齐
        /// </summary>
        /// <param name="isChecked">是否选择状态</param>
        public void OnRightAlign(bool isChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnRightAlign(isChecked);
        }
        //对齐
        /// <summary>
        /// 对齐
        /// </summary>
        /// <param name="isChecked">是否选择状态</param>
        public void OnJustiFiedAlign(bool isChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnJustiFiedAlign(isChecked);
        }
        //分布
        /// <summary>
        /// 分布
        /// </summary>
        /// <param name="isChecked">是否选择状态</param>
        public void OnDistributedAlign(bool isChecked)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.OnDistributedAlign(isChecked);
        }

        /// <summary>
        /// 获取标尺显示状态
        /// </summary>
        public bool getRulerStatus()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Returns false with no drawing. doShowRuler below takes no argument, so showing or
            // hiding depends on Utils.
            return ZwSoft.ZwCAD.Internal.Utils.getRulerStatus();
        }

        /// <summary>
        /// 转换标尺显示
        /// </summary>
        public void doShowRuler()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.doShowRuler();
        }

        public void insertField()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // insertField and insertText forward without arguments. Any dialog or input happens
            // inside Utils.
            ZwSoft.ZwCAD.Internal.Utils.insertField();
        }

        public void insertText()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.insertText();
        }

        /// <summary>
        /// 查找与替换
        /// </summary>
        public void findAndReplace()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.findAndReplace();
        }

        //特性粘贴
        public void specialPaste(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The paste kind is an index passed through unchanged.
            ZwSoft.ZwCAD.Internal.Utils.specialPaste(index);
        }
        //关闭文本编辑器
        public void textOK()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Forwards to Utils.textOK. No field of this class is reset here, so textColorName and
            // the indexes keep their values for later calls.
            ZwSoft.ZwCAD.Internal.Utils.textOK();
        }

        public void textCopy()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.textCopy();
        }

        public void textCut()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.textCut();
        }

        /// <summary>
        /// 设置编辑器,1:单行编辑 2:多行编辑 3: 统一格式
        /// </summary>
        public void setEditor(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The index passes through without checking. Values outside those listed above reach
            // Utils unchanged.
            ZwSoft.ZwCAD.Internal.Utils.setEditor(index);
        }
 
        public void setCharSet(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The index is not checked against getCurrentCharsetType or any list here.
            ZwSoft.ZwCAD.Internal.Utils.setCharSet(index);
        }
        //透明度
        public int getTransparencyType()
        {
            if (null == ZwDocNet.CurDwg()) { return 0; }
            // Returns 0 when no drawing is open. setTransparency below passes its index through
            // unchanged.
            return ZwSoft.ZwCAD.Internal.Utils.getTransparencyType();
        }

        public void setTransparency(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setTransparency(index);
        }

        public bool isShowToolbar()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Like the other isShow* queries, returns false with no drawing, so every option reads
            // as hidden.
            return ZwSoft.ZwCAD.Internal.Utils.isShowToolbar();
        }

        public bool isShowOption()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isShowOption();
        }

        public bool isShowWYSIWYG()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isShowWYSIWYG();
        }

        public bool isShowMtextWAI()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isShowMtextWAI();
        }

        public bool isShowExitWAI()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isShowExitWAI();
        }
        //拼写检查
        public bool GetSpellingCheckOn()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Returns false when no drawing is open. SetSpellingCheckOn below passes its flag
            // through without comparing it with this value.
            return ZwSoft.ZwCAD.Internal.Utils.GetSpellingCheckOn();
        }

        public void SetSpellingCheckOn(bool bSpeckCheckOn)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.SetSpellingCheckOn(bSpeckCheckOn);
        }

        public void ChangeSpellingDictionary()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The dictionary and rule commands forward without arguments. Any choice is made
            // inside Utils.
            ZwSoft.ZwCAD.Internal.Utils.ChangeSpellingDictionary();
        }

        public void ChangeSpellingRule()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.ChangeSpellingRule();
        }
        //段落
        /// <summary>
        /// 段落对话框
        /// </summary>
        public void OnParagraphDialog()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // No state of this class is read or changed around the dialog.
            ZwSoft.ZwCAD.Internal.Utils.OnParagraphDialog();
        }

        public bool getAutoCaps()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.getAutoCaps();
        }

        public void setAutoCaps(bool bAutoCaps)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The flag passes through unchanged. getAutoCaps above reads the state back.
            ZwSoft.ZwCAD.Internal.Utils.setAutoCaps(bAutoCaps);
        }
        //列
        public void OnColumn(int index, bool bIsFromColumnNumber = false, bool bIsFromColumnCombo=false)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Both optional flags default to false when omitted, and all three arguments reach
            // Utils in the same order.
            ZwSoft.ZwCAD.Internal.Utils.OnColumn(index, bIsFromColumnNumber, bIsFromColumnCombo);
        }

        public int getColumnType()
        {
            if (null == ZwDocNet.CurDwg()) { return 0; }
            return ZwSoft.ZwCAD.Internal.Utils.getColumnType();
        }

        public int GetColumnCount()
        {
            // Returns 0 when no drawing is open, the same value as a zero column count.
            if (null == ZwDocNet.CurDwg()) { return 0; }
            return ZwSoft.ZwCAD.Internal.Utils.GetColumnCount();
        }

        /// <summary>
        /// 获取列宽自动高度
        /// </summary>
        public bool isAutoHeight()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isAutoHeight();
        }
        //编号

        public void setNumberingType(int index)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The numbering type index passes through unchanged. getNumberType below reads it
            // back.
            ZwSoft.ZwCAD.Internal.Utils.setNumberingType(index);
        }

        public void setNumberingRestart()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // setNumberingRestart and setNumberingContinue take no arguments, so the paragraph
            // they act on is chosen by Utils.
            ZwSoft.ZwCAD.Internal.Utils.setNumberingRestart();
        }

        public void setNumberingContinue()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.setNumberingContinue();
        }

        public bool isAutolistEnabled()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isAutolistEnabled();
        }

        public bool isDetectSpaceEnabled()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isDetectSpaceEnabled();
        }

        public bool isNumberingEnabled()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isNumberingEnabled();
        }

        public int getNumberType()
        {
            // Uses -1 as its no-drawing value, unlike the other int queries here, which return 0,
            // or 11 in getCurrentCharsetType.
            if (null == ZwDocNet.CurDwg()) { return -1; }
            return ZwSoft.ZwCAD.Internal.Utils.getNumberType();
        }

        public bool isNumberingClosed()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isNumberingClosed();
        }

        public void setNumberCapital(bool bIsNumberCapital)
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // The flag passes through unchanged. isNumberCapital below reads the state back.
            ZwSoft.ZwCAD.Internal.Utils.setNumberCapital(bIsNumberCapital);
        }

        public bool isNumberCapital()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isNumberCapital();
        }

        public bool isTextColorUnless() {
            // This and every other *Unless query below return false with no drawing, so nothing is
            // reported as unavailable when no drawing is open.
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isTextColorUnless();
        }

        public bool isTextSizeUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isTextSizeUnless();
        }

        /// <summary>
        /// 字体记录中是否有SHX字体
        /// </summary>
        /// <returns>字体记录中是否有SHX字体</returns>
        public bool isFontUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isFontUnless();
        }

        public bool IsForbitColumn()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Returns false when no drawing is open.
            return ZwSoft.ZwCAD.Internal.Utils.IsForbitColumn();
        }
        /// <summary>
        /// 加粗状态不可用,AC5.0中加粗和斜体是由shx文件控制
        /// </summary>
        /// <returns>加粗状态不可用</returns>
        public bool isFontBoldUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isFontBoldUnless();
        }
        /// <summary>
        /// 斜体状态不可用
        /// </summary>
        /// <returns>斜体状态不可用</returns>
        public bool isFontItalicUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isFontItalicUnless();
        }

        /// <summary>
        /// 上划线
        /// </summary>
        /// <returns>上划线的状态</returns>
        public bool isOverlinedUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isOverlinedUnless();
        }

        /// <summary>
        /// 下划线
        /// </summary>
        /// <returns>下划线的状态</returns>
        public bool isUnderlinedUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isUnderlinedUnless();
        }

        /// <summary>
        /// 删除线
        /// </summary>
        /// <returns>删除线的状态</returns>
        public bool isStrikeThroughUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isStrikeThroughUnless();
        }

        /// <summary>
        /// 倾斜角度状态不可用,AC5.0中倾斜角度由shx文件控制
        /// </summary>
        /// <returns>倾斜角度的状态</returns>
        public bool isAngleFactorUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isAngleFactorUnless();
        }

        public bool isTracingFactorUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // Same pattern as the other *Unless queries: false with no drawing, otherwise the
            // Utils answer.
            return ZwSoft.ZwCAD.Internal.Utils.isTracingFactorUnless();
        }

        /// <summary>
        /// 宽度状态不可用
        /// </summary>
        /// <returns>宽度的状态</returns>
        public bool isWidthFactorUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isWidthFactorUnless();
        }

        public bool isParagraphIndentUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isParagraphIndentUnless();
        }

        public bool isSimpleMtext()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // false with no drawing, so a missing drawing reads the same as a "not simple" answer.
            return ZwSoft.ZwCAD.Internal.Utils.isSimpleMtext();
        }

        public bool isNumberUnless()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            return ZwSoft.ZwCAD.Internal.Utils.isNumberUnless();
        }

        public bool isNotDimOrTableType()
        {
            if (null == ZwDocNet.CurDwg()) { return false; }
            // false with no drawing, the same as a false answer from Utils.
            return ZwSoft.ZwCAD.Internal.Utils.isNotDimOrTableType();
        }


        public int CurrentRenderMode()
        {
            if (null == ZwDocNet.CurDwg()) { return 0; }
            // Returns 0 when no drawing is open, so 0 also covers the no-drawing case.
            return ZwSoft.ZwCAD.Internal.Utils.CurrentRenderMode();
        }

        public void increaseIndent()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            // Unlike setParagraphIndent, takes no index. The step size is determined inside Utils,
            // as it is for decreaseIndent.
            ZwSoft.ZwCAD.Internal.Utils.increaseIndent();
        }

        public void decreaseIndent()
        {
            if (null == ZwDocNet.CurDwg()) { return; }
            ZwSoft.ZwCAD.Internal.Utils.decreaseIndent();
        }

        public int getCurrentCharsetType()
        {
            // Returns 11 rather than 0 when no drawing is open. It is the only int query here with
            // that fallback.
            if (null == ZwDocNet.CurDwg()) { return 11; }
            return ZwSoft.ZwCAD.Internal.Utils.getCurrentCharsetType();
        }

        public string getStringWithPrecision(double value)
        {
            if (null == ZwDocNet.CurDwg()) { return string.Empty; }
            // Formatting is done only by Utils. With no drawing the result is an empty string, not
            // a plain ToString of value.
            return ZwSoft.ZwCAD.Internal.Utils.getStringWithPrecision(value);
        }
    }
}
