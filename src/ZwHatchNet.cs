/*
 * Connects a hatch-property panel to the drawing. Every setter first checks whether a hatch is
 * being created (HatchCreation nonzero). If so, it writes the matching hatch system variable; if
 * not, it edits each selected Hatch entity inside a locked-document transaction. Reads go the
 * other way: calcHatchInfo fills the shared m_HatchInfo cache either from those system variables
 * or by merging the properties of the selected hatches, and the get* methods answer from that
 * cache together with its *Exist flags. Angles cross this boundary in degrees but are stored in
 * radians, while tint and transparency cross as 0-100 percentages. Callers must set isDirty and
 * call calcHatchInfo before reading, or the getters return the previous values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.PlottingServices;

using ZW = ZwSoft.ZwCAD;

using ZwRibbonBase;

using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
using E = ZwSoft.ZwCAD.EditorInput;



namespace GarreBex
{
	/// <summary>
	/// One instance holds the pattern gallery, the cached HatchInfo and the transparency helper, so
	/// all state here is per instance and shared by the getters and setters of that instance.
	/// </summary>
	public class ZwHatchNet
	{
        public bool NeedSetValue
        {
            get;
            set;
            
        }
		public ZwHatchNet()
		{
            NeedSetValue = false;
		}

        /// <summary>
        /// Assigned from ZwWpfHelp.m_MsgCenter when the instance is constructed, so it holds
        /// whatever that member referred to at that moment.
        /// </summary>
        private CWpfMessageCenter m_MsgCenter = ZwWpfHelp.m_MsgCenter;
		/// <summary>
		/// Supplies the default gallery entries, name and index lookups for gradients, and the
		/// current solid, gradient, pattern and user-defined names that the set-pattern methods
		/// write to system variables or send to the command line.
		/// </summary>
		public ZwHatchPatternGallery m_PatternGallery = new ZwHatchPatternGallery();
        /// <summary>
        /// Cache read by every getter below. Both calcHatchInfo paths overwrite it with copyFrom,
        /// and the selected-object path also writes m_SeclectedUserDefined into it directly.
        /// </summary>
        public HatchInfo m_HatchInfo = new HatchInfo();
        /// <summary>
        /// Used for transparency only when no hatch is being created: setTransparency hands it a
        /// Transparency, and getTransparencyInfo asks it for the displayed value.
        /// </summary>
        private ZwTransparencyNet m_transparencyNet = new ZwTransparencyNet();
        public HatchInfo getHatchInfo()
        {
            return m_HatchInfo;
        }
        /// <summary>
        /// A caller must set this to true before calcHatchInfo will recompute anything.
        /// calcHatchInfo clears it, so a second call without a new true does nothing.
        /// </summary>
        public bool isDirty
        {
            get;
            set;
        }
        /// <summary>
        /// Picks its source by mode: during creation the cache mirrors the hatch system variables,
        /// otherwise the current implied selection. The flag is cleared even when the selection
        /// path returns early, for example with nothing selected, and the previous cache then stays
        /// in place.
        /// </summary>
        public void calcHatchInfo()
        {
            if (!this.isDirty) return;
            if (this.inCreating())
            {
                GetHatchInfoOfSysvars();
            }
            else
            {
                GetHatchInfoOfSelectedObjects();
            }
            this.isDirty = false;
        }
        public bool inCreating()
        {
            // A null HatchCreation value converts to 0 and counts as not creating; any nonzero
            // number counts as creating, and a non-numeric string makes Convert.ToInt16 throw.
            if (Convert.ToInt16(ZwDocNet.GetSysVar("HatchCreation")) == 0) return false;
            else return true;
        }
        public List<ZwHatchPatternGalleryInfo> GetDefaultPatternGallery()
        {
            return m_PatternGallery.GetDefaultPatternGallery();
        }
        /// <summary>
        /// Returns -1 when there is no implied selection set at all, which keeps that case apart
        /// from an empty set (0).
        /// </summary>
        public int SelectedObjectNum()
        {
            if (ZwDocNet.ImpliedSelection == null)
                return -1;
            return ZwDocNet.ImpliedSelection.Count;
        }
        /// <summary>
        /// Visits the implied selection in order and opens each object for read outside any
        /// transaction. The first hatch read is copied into m_HatchInfo, and each later hatch is
        /// combined into it through HatchInfo.intersection. With no drawing or an empty selection
        /// the method returns without touching the cache.
        /// </summary>
        public void GetHatchInfoOfSelectedObjects()
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (ZwDocNet.ImpliedSelection == null || ZwDocNet.ImpliedSelection.Count <= 0) return;
            ZwSoft.ZwCAD.DatabaseServices.ObjectId[] impliedSelectedIds = ZwDocNet.ImpliedSelection.GetObjectIds();
            ZwSoft.ZwCAD.DatabaseServices.Database db = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            // One temporary object serves every hatch. Init resets it before each hatch so that no
            // field carries over from the previous one.
            HatchInfo tmpHatchInfo = new HatchInfo();
            // Decides whether the next hatch overwrites m_HatchInfo (first hatch) or is merged
            // into it.
            bool firstHatch = true;
            foreach(ZwSoft.ZwCAD.DatabaseServices.ObjectId objId in impliedSelectedIds)
            {
                ZwSoft.ZwCAD.DatabaseServices.Hatch pEnt = null;
                try
                {
                    // Objects opened with Open rather than through a transaction must be closed
                    // explicitly; the finally block does this for hatches.
                    DBObject obj = objId.Open(ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                    if (null == obj) continue;
                    pEnt = obj as ZwSoft.ZwCAD.DatabaseServices.Hatch;
                    // A non-hatch object is closed here and ends the whole loop through break, so
                    // hatches after it in the selection are not read. The finally block skips it
                    // because pEnt is still null.
                    if (null == pEnt)
                    {
                        obj.Close();
                        break;
                    }
                    tmpHatchInfo.Init();
                    tmpHatchInfo.m_bIsSolidFill = pEnt.IsSolidFill;
                    tmpHatchInfo.m_bIsGradient = pEnt.IsGradient;
                    // Gradient takes precedence over solid fill, which takes precedence over the
                    // user-defined versus predefined split, so each hatch gets exactly one pattern
                    // type.
                    if (tmpHatchInfo.m_bIsGradient)
                    {
                        tmpHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eGradient;
                    }
                    else
                    {
                        if (tmpHatchInfo.m_bIsSolidFill)
                        {
                            tmpHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eSolid;
                        }
                        else
                        {
                            if (pEnt.PatternType ==
                                ZwSoft.ZwCAD.DatabaseServices.HatchPatternType.UserDefined)
                            {
                                tmpHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eUserDefined;
                                // Set on the cache directly as well as on the temporary copy,
                                // before copyFrom or intersection runs. isSelectedUserDefined
                                // reads this field without checking PatternTypeExist.
                                m_HatchInfo.m_SeclectedUserDefined = HatchInfo.HatchPatternFlags.eUserDefined;
                                tmpHatchInfo.m_SeclectedUserDefined = HatchInfo.HatchPatternFlags.eUserDefined;
                            }
                            else
                            {
                                tmpHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.ePattern;
                            }
                        }
                    }
                    tmpHatchInfo.m_layerId = pEnt.LayerId;
                    tmpHatchInfo.m_dGradientAngle = pEnt.GradientAngle;
                    if (tmpHatchInfo.m_bIsGradient)
                    {
                        ZwSoft.ZwCAD.DatabaseServices.GradientColor[] gradientColors = pEnt.GetGradientColors();
                        // Colors are taken only when exactly two gradient colors come back;
                        // otherwise both fields keep their Init values.
                        if (gradientColors.Length == 2)
                        {
                            tmpHatchInfo.m_dGradientColor1 = gradientColors[0].Color;
                            tmpHatchInfo.m_dGradientColor2 = gradientColors[1].Color;
                        }
                        // For gradients the gradient name fills the pattern-name slot, which
                        // matches the gallery name that GetHatchInfoOfSysvars stores.
                        tmpHatchInfo.m_strPatternName = pEnt.GradientName;
                    }
                    else
                    {
                        if (pEnt.PatternType ==
                            ZwSoft.ZwCAD.DatabaseServices.HatchPatternType.UserDefined)
                        {
                            // User-defined hatches are reported under the fixed name USER, the
                            // same normalised name that the system-variable path produces.
                            tmpHatchInfo.m_strPatternName = "USER";
                        }
                        else
                        {
                            tmpHatchInfo.m_strPatternName = pEnt.PatternName;
                        }
                    }
                    tmpHatchInfo.m_bGradientOneColorMode = pEnt.GradientOneColorMode;
                    // ShadeTintValue is on a 0-1 scale and the cache holds a percentage, so 0.35
                    // becomes 35; setHatchGradientTint divides by 100 on the way back.
                    tmpHatchInfo.m_dTintValue = pEnt.ShadeTintValue * 100.0;
                    tmpHatchInfo.m_patternColor = pEnt.Color;
                    tmpHatchInfo.m_backgroundColor = pEnt.BackgroundColor;
                    // Angles stay in radians in the cache; getPatternAngle, getUserAngle and
                    // getGradientAngle convert them to degrees.
                    tmpHatchInfo.m_dPatternAngle = pEnt.PatternAngle;
                    tmpHatchInfo.m_dPatternScale = pEnt.PatternScale;
                    tmpHatchInfo.m_dPatternSpace = pEnt.PatternSpace;
                    tmpHatchInfo.m_bPatternDouble = pEnt.PatternDouble;
                    tmpHatchInfo.m_bAssociative = pEnt.Associative;
                    ZwSoft.ZwCAD.DatabaseServices.HatchStyle pStyle = pEnt.HatchStyle;
                    // The HatchStyle value is stored as its integer, the same number that
                    // setHatchIslandDetectionMode casts back to HatchStyle for codes 0-2.
                    tmpHatchInfo.m_iIslandDetection = (int)pStyle;
                    if (AnnotativeStates.True == pEnt.Annotative)
                        tmpHatchInfo.m_bAnnotative = true;
                    else
                        tmpHatchInfo.m_bAnnotative = false;
                    // Any shift whose magnitude is below float.Epsilon counts as no shift.
                    // setGradientShift only ever writes 0.0 or 1.0, so values it writes read back
                    // exactly.
                    if (Math.Abs(pEnt.GradientShift) < float.Epsilon)
                        tmpHatchInfo.m_bGradientShift = false;
                    else
                        tmpHatchInfo.m_bGradientShift = true;
                    int loopCount = pEnt.NumberOfLoops;
                    // A hatch with exactly one loop is reported as separate; zero loops or several
                    // loops report false.
                    tmpHatchInfo.m_bSeparate = (loopCount == 1);
                    if (firstHatch)
                    {
                        firstHatch = false;
                        this.m_HatchInfo.copyFrom(tmpHatchInfo);
                    }
                    else
                    {
                        this.m_HatchInfo.intersection(tmpHatchInfo);
                    }
                }
                catch
                {
                    // An exception while reading one object skips only that object and moves to
                    // the next id. The finally block still closes the hatch if the object was
                    // opened as one.
                    continue;
                }
                finally
                {
                    if (null != pEnt)
                    {
                        pEnt.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Builds a HatchInfo from the hatch system variables and copies it into the cache in one
        /// step. Every variable is read before any field is assigned. A conversion failure during
        /// the reads therefore leaves only Init defaults, while a failure later, for example in a
        /// color conversion, leaves the fields assigned before it.
        /// </summary>
        public void GetHatchInfoOfSysvars()
        {
            HatchInfo sysHatchInfo = new HatchInfo();
            sysHatchInfo.Init();
            try
            {
                int sep = Convert.ToInt16(ZwDocNet.GetSysVar("HPSEPARATE"));
                int ht = Convert.ToInt16(ZwDocNet.GetSysVar("HATCHTYPE"));
                int isInherit = Convert.ToInt16(ZwDocNet.GetSysVar("HPINHERIT"));
                short islmode = Convert.ToInt16(ZwDocNet.GetSysVar("HPISLANDDETECTIONMODE"));
                int islanddetect = Convert.ToInt16(ZwDocNet.GetSysVar("HPISLANDDETECTION"));
                double gaptol = Convert.ToDouble(ZwDocNet.GetSysVar("HPGAPTOL"));
                int bndset = Convert.ToInt16(ZwDocNet.GetSysVar("HPBOUND"));
                string strLayer = Convert.ToString(ZwDocNet.GetSysVar("HPLAYER"));
                int assoc = Convert.ToInt16(ZwDocNet.GetSysVar("HPASSOC"));
                int annoset = Convert.ToInt16(ZwDocNet.GetSysVar("HPANNOTATIVE"));
                string strName = Convert.ToString(ZwDocNet.GetSysVar("HPNAME"));
                double dspace = Convert.ToDouble(ZwDocNet.GetSysVar("HPSPACE"));
                int uni = Convert.ToInt16(ZwDocNet.GetSysVar("HPDOUBLE"));
                int dorder = Convert.ToInt16(ZwDocNet.GetSysVar("HPDRAWORDER"));
                double dscale = Convert.ToDouble(ZwDocNet.GetSysVar("HPSCALE"));
                int gradoff = Convert.ToInt16(ZwDocNet.GetSysVar("GFSHIFT"));
                int gclr = Convert.ToInt16(ZwDocNet.GetSysVar("GFCLRSTATE"));
                double gtint = Convert.ToDouble(ZwDocNet.GetSysVar("GFCLRLUM"));
                string hcolor = Convert.ToString(ZwDocNet.GetSysVar("HPCOLOR"));
                string hbackground = Convert.ToString(ZwDocNet.GetSysVar("HPBACKGROUNDCOLOR"));
                string gcolor1 = Convert.ToString(ZwDocNet.GetSysVar("GFCLR1"));
                string gcolor2 = Convert.ToString(ZwDocNet.GetSysVar("GFCLR2"));
                string htrans = Convert.ToString(ZwDocNet.GetSysVar("HPTRANSPARENCY"));
                double hatchang = Convert.ToDouble(ZwDocNet.GetSysVar("HPANG"));
                double gradang = Convert.ToDouble(ZwDocNet.GetSysVar("GFANG"));
                // HPNAME is compared with SOLID case-insensitively. The gradient test below still
                // takes precedence when HATCHTYPE is 1.
                sysHatchInfo.m_bIsSolidFill = (strName.Equals("SOLID", StringComparison.CurrentCultureIgnoreCase));
                sysHatchInfo.m_bIsGradient = (ht == 1);
                sysHatchInfo.m_iDrawOrder = dorder;
                // When HPISLANDDETECTIONMODE is not 1 the cache gets 3, a value outside the 0-2
                // style codes. setHatchIslandDetectionMode writes mode 0 for code 3, so that
                // choice reads back as 3.
                if (islmode == 1)
                    sysHatchInfo.m_iIslandDetection = islanddetect;
                else
                    sysHatchInfo.m_iIslandDetection = 3;
                if (sysHatchInfo.m_bIsGradient)
                {
                    sysHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eGradient;
                    sysHatchInfo.m_dGradientAngle = gradang;
                    // For gradients HPNAME is ignored and the name comes from the GFNAME index
                    // through the gallery. When reached from calcHatchInfo, creation mode holds,
                    // so getHatchGradientName does not take its null branch.
                    strName = getHatchGradientName();
                }
                else
                {
                    if (sysHatchInfo.m_bIsSolidFill)
                    {
                        sysHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eSolid;
                    }
                    else
                    {
                        // Both _USER, the form that setCurHatchPatternByName writes, and USER are
                        // normalised to USER, matching the selected-object path.
                        if (strName.Equals("_USER", StringComparison.CurrentCultureIgnoreCase) ||
                            strName.Equals("USER", StringComparison.CurrentCultureIgnoreCase))
                        {
                            sysHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.eUserDefined;
                            strName = "USER";
                        }
                        else
                        {
                            sysHatchInfo.m_PatternType = HatchInfo.HatchPatternFlags.ePattern;
                        }
                    }
                }
                sysHatchInfo.m_strPatternName = strName;
                sysHatchInfo.m_dPatternAngle = hatchang;
                sysHatchInfo.m_dPatternScale = dscale;
                sysHatchInfo.m_dPatternSpace = dspace;
                // Integer flags become booleans: any nonzero HPDOUBLE, HPASSOC or HPANNOTATIVE
                // counts as on, whereas GFCLRSTATE, GFSHIFT and HPSEPARATE count as on only when
                // exactly 1.
                sysHatchInfo.m_bPatternDouble = (uni != 0);
                sysHatchInfo.m_bAssociative = (assoc != 0);
                sysHatchInfo.m_bAnnotative = (annoset != 0);
                sysHatchInfo.m_bGradientOneColorMode = (gclr == 1);
                sysHatchInfo.m_bGradientShift = (gradoff == 1);
                // Colors are parsed from their system-variable strings with StringToZcCmColorEx;
                // setHatchColor writes them back with ZcCmColorToString or as a single dot.
                sysHatchInfo.m_patternColor = ZwSoft.ZwCAD.ApplicationServices.Utilities.StringToZcCmColorEx(hcolor);
                sysHatchInfo.m_backgroundColor = ZwSoft.ZwCAD.ApplicationServices.Utilities.StringToZcCmColorEx(hbackground);
                sysHatchInfo.m_dGradientColor1 = ZwSoft.ZwCAD.ApplicationServices.Utilities.StringToZcCmColorEx(gcolor1);
                sysHatchInfo.m_dGradientColor2 = ZwSoft.ZwCAD.ApplicationServices.Utilities.StringToZcCmColorEx(gcolor2);
                // GFCLRLUM holds the 0-1 tint that setHatchGradientTint writes, so 0.5 is cached
                // as 50.
                sysHatchInfo.m_dTintValue = gtint * 100;
                sysHatchInfo.m_bSeparate = (sep == 1);
            }
            catch
            {
            }

            // Runs even after a caught exception, so in creation mode the cache is always
            // overwritten by this call.
            m_HatchInfo.copyFrom(sysHatchInfo);
        }
        public Boolean patternTypeExist()
        {
            return m_HatchInfo.PatternTypeExist;
        }
        /// <summary>
        /// Returns true only when the pattern type and the gradient flag are both known and the
        /// flag is set; an unknown type gives false.
        /// </summary>
        public bool isGradient()
        {
            if (!m_HatchInfo.PatternTypeExist)
                return false;
            if (m_HatchInfo.IsGradientExist && m_HatchInfo.m_bIsGradient == true)
                return true;
            return false;
        }
        public bool isUserDefined()
        {
            if (!m_HatchInfo.PatternTypeExist)
                return false;
            if (m_HatchInfo.m_PatternType == HatchInfo.HatchPatternFlags.eUserDefined)
                return true;
            return false;
        }
        /// <summary>
        /// Unlike the neighbouring checks, this one does not test PatternTypeExist. It reports the
        /// field that GetHatchInfoOfSelectedObjects sets when it meets a user-defined hatch.
        /// </summary>
        public bool isSelectedUserDefined()
        {
            if (m_HatchInfo.m_SeclectedUserDefined == HatchInfo.HatchPatternFlags.eUserDefined)
                return true;
            return false;
        }
        public bool isSolid()
        {
            if (!m_HatchInfo.PatternTypeExist)
                return false;
            if (m_HatchInfo.m_PatternType == HatchInfo.HatchPatternFlags.eSolid)
                return true;
            return false;
        }
        public bool isPattern()
        {
            if (!m_HatchInfo.PatternTypeExist)
                return false;
            if (m_HatchInfo.m_PatternType == HatchInfo.HatchPatternFlags.ePattern)
                return true;
            return false;
        }
        /// <summary>
        /// Answers only in creation mode, by mapping the GFNAME index through the gallery;
        /// otherwise it returns null.
        /// </summary>
        public string getHatchGradientName()
        {
            if (this.inCreating())
            {
                int gradIndex = Convert.ToInt16(ZwDocNet.GetSysVar("GFNAME"));
                return m_PatternGallery.getGradientNameByIndex(gradIndex);
            }
            return null;
        }
        /// <summary>
        /// Starts from the entry that ZwColorNet returns for index 256. When selected hatches are
        /// being edited and their layer is known, its swatch is replaced with that layer's actual
        /// color. During creation the entry is returned unchanged.
        /// </summary>
        public LayerMetaInfo getByLayerColorInfo()
        {
            LayerMetaInfo findinfo = ZwColorNet.GetColorInfoFromIndex(256);
            if (!this.inCreating() && m_HatchInfo.LayerIdExist)
            {
                ZwSoft.ZwCAD.Colors.Color clr = ZwColorNet.GetColorOfLayer(m_HatchInfo.m_layerId);
                if (clr != null)
                {
                    // Copies the layer color's alpha, red, green and blue channels into a WPF
                    // color for the swatch.
                    findinfo.LayerColor = System.Windows.Media.Color.FromArgb(clr.ColorValue.A,
                       clr.ColorValue.R,
                       clr.ColorValue.G,
                       clr.ColorValue.B);
                }
            }
            return findinfo;
        }
        /// <summary>
        /// The list order is fixed: the getByLayerColorInfo entry, the index-0 entry, the
        /// getColorInfoUseCurrent entry only during creation, then indices 1 through 7. That gives
        /// 9 entries when editing and 10 when creating.
        /// </summary>
        public List<LayerMetaInfo> getInitColorInfoListForPattern()
        {
            List<LayerMetaInfo> initList = new List<LayerMetaInfo>();
            LayerMetaInfo byLayerInfo = getByLayerColorInfo();
            LayerMetaInfo byBlockInfo = ZwColorNet.GetColorInfoFromIndex(0);
            initList.Add(byLayerInfo);
            initList.Add(byBlockInfo);
            if (this.inCreating())
            {
                LayerMetaInfo currentColorInfo = getColorInfoUseCurrent();
                initList.Add(currentColorInfo);
            }
            for (short k = 1; k < 8; k++)
            {
                LayerMetaInfo clrInfo = ZwColorNet.GetColorInfoFromIndex(k);
                initList.Add(clrInfo);
            }
            return initList;
        }
        /// <summary>
        /// Eight entries: the getColorInfoNone entry followed by indices 1 through 7.
        /// </summary>
        public List<LayerMetaInfo> getInitColorInfoListForPatternBG()
        {
            List<LayerMetaInfo> initList = new List<LayerMetaInfo>();
            LayerMetaInfo notInfo = getColorInfoNone();
            initList.Add(notInfo);
            for (short k = 1; k < 8; k++)
            {
                LayerMetaInfo clrInfo = ZwColorNet.GetColorInfoFromIndex(k);
                initList.Add(clrInfo);
            }
            return initList;
        }
        /// <summary>
        /// Seven entries, indices 1 through 7, with no special leading entries.
        /// </summary>
        public List<LayerMetaInfo> getInitColorInfoListForGradient()
        {
            List<LayerMetaInfo> initList = new List<LayerMetaInfo>();
            for (short k = 1; k < 8; k++)
            {
                LayerMetaInfo clrInfo = ZwColorNet.GetColorInfoFromIndex(k);
                initList.Add(clrInfo);
            }
            return initList;
        }
        /// <summary>
        /// Returns null when PatternColorExist is false. A null or None color maps to the
        /// getColorInfoUseCurrent entry, and a ByLayer color maps to getByLayerColorInfo so the
        /// swatch shows the layer's color. Any other color goes through GetColorInfoFromZcadColor.
        /// </summary>
        public LayerMetaInfo getPatternColorInfo()
        {
            if (m_HatchInfo.PatternColorExist)
            {
                if (m_HatchInfo.m_patternColor == null ||
                    m_HatchInfo.m_patternColor.IsNone)
                {
                    return getColorInfoUseCurrent();
                }
                if (m_HatchInfo.m_patternColor.ColorMethod == ZwSoft.ZwCAD.Colors.ColorMethod.ByLayer)
                {
                    return getByLayerColorInfo();
                }
                return ZwColorNet.GetColorInfoFromZcadColor(m_HatchInfo.m_patternColor);
            }
            return null;
        }
        /// <summary>
        /// Returns null when BackgroundColorExist is false. A null or None background maps to the
        /// getColorInfoNone entry, and any other color is converted directly.
        /// </summary>
        public LayerMetaInfo getBackgroundColorInfo()
        {
            if (m_HatchInfo.BackgroundColorExist)
            {
                if (m_HatchInfo.m_backgroundColor == null ||
                    m_HatchInfo.m_backgroundColor.IsNone)
                {
                    return getColorInfoNone();
                }
                return ZwColorNet.GetColorInfoFromZcadColor(m_HatchInfo.m_backgroundColor);
            }
            return null;
        }
        /// <summary>
        /// This method and getColorInfoNone both start from the index-257 entry and differ only in
        /// the resource string used as the name. setHatchColor compares ColorName against these two
        /// strings to decide when to write a single dot.
        /// </summary>
        private LayerMetaInfo getColorInfoUseCurrent()
        {
            LayerMetaInfo findinfo = ZwColorNet.GetColorInfoFromIndex(257);
            findinfo.ColorName = SupportResourceUtil.GetString("ID_RB4405");
            // The swatch comes from index 7 with ColorMethod.None; the null check only guards the
            // conversion into a WPF color.
            ZwSoft.ZwCAD.Colors.Color clr = ZwSoft.ZwCAD.Colors.Color.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 7);
            if (clr != null)
            {
                findinfo.LayerColor = System.Windows.Media.Color.FromArgb(clr.ColorValue.A,
                    clr.ColorValue.R,
                    clr.ColorValue.G,
                    clr.ColorValue.B);
            }
            return findinfo;
        }
        private LayerMetaInfo getColorInfoNone()
        {
            LayerMetaInfo findinfo = ZwColorNet.GetColorInfoFromIndex(257);
            findinfo.ColorName = SupportResourceUtil.GetString("ID_RB4387");
            ZwSoft.ZwCAD.Colors.Color clr = ZwSoft.ZwCAD.Colors.Color.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 7);
            if (clr != null)
            {
                findinfo.LayerColor = System.Windows.Media.Color.FromArgb(clr.ColorValue.A,
                    clr.ColorValue.R,
                    clr.ColorValue.G,
                    clr.ColorValue.B);
            }
            return findinfo;
        }
        /// <summary>
        /// Codes 0 and 1 pick the two inherited methods, and any other code takes iValue as a
        /// percentage. Code 4 writes a single dot only during creation; when editing, code 4 goes
        /// through the percentage branch like any other code. During creation the choice becomes an
        /// HPTRANSPARENCY string, and otherwise it becomes a Transparency object for the selected
        /// objects.
        /// </summary>
        public void setTransparency(int iMethod, /* for custom */int iValue = 0)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                string methodValue = null;
                if (iMethod == 0)
                {
                    methodValue = "ByLayer";
                }
                else if (iMethod == 1)
                {
                    methodValue = "ByBlock";
                }
                else if (iMethod == 4) // ok button
                {
                    methodValue = ".";
                }
                else
                {
                    // Any other code writes iValue as a decimal string, so 30 becomes "30".
                    methodValue = Convert.ToString(iValue);
                }
                ZwDocNet.SetSysVar("HPTRANSPARENCY", methodValue);
            }
            else
            {
                ZwSoft.ZwCAD.Colors.Transparency trans = new ZwSoft.ZwCAD.Colors.Transparency();
                if (iMethod == 0)
                {
                    trans.SetMethod(ZwSoft.ZwCAD.Colors.TransparencyMethod.ByLayer);
                }
                else if (iMethod == 1)
                {
                    trans.SetMethod(ZwSoft.ZwCAD.Colors.TransparencyMethod.ByBlock);
                }
                else
                {
                    // Converts a percentage to an alpha with integer math: 40 gives (100 - 40) *
                    // 255 / 100 = 153, and 25 gives 19125 / 100 = 191. Values outside 0..100 push
                    // the result past 0-255, for example 101 gives -2, and Convert.ToByte then
                    // throws OverflowException.
                    iValue = (100 - iValue) * 255 / 100;
                    byte alpha = Convert.ToByte(iValue);
                    trans.SetAlpha(alpha);
                }
                // The Transparency object goes to m_transparencyNet rather than through
                // setSelectdHatchEnt.
                m_transparencyNet.SetTransparency(trans);
            }
        }
        /// <summary>
        /// Works out the percentage that an inherited transparency resolves to, using the layer
        /// named in HPLAYER, or the current layer when HPLAYER is a single dot. It returns -2 when
        /// there is no drawing, HPLAYER is empty or the named layer is missing, and 0 otherwise.
        /// nTransparencyValue stays 0 when the layer's transparency is not by alpha.
        /// </summary>
        public int getTransparencyEqualBylayer(out int nTransparencyValue)
        {
            nTransparencyValue = 0;
            string curLayerName = Convert.ToString(ZwDocNet.GetSysVar("HPLAYER"));
            ZwSoft.ZwCAD.DatabaseServices.Database curDb = ZwDocNet.CurDwg();
            if (string.IsNullOrEmpty(curLayerName) || null == curDb)
                return -2;
            // current layer
            if (string.Compare(curLayerName, ".", true) == 0)
            {
                // get from current layer
                ZwSoft.ZwCAD.Colors.Transparency zcadTrans = this.GetTransparencyOfLayer(curDb.Clayer);
                if (zcadTrans.IsByAlpha)
                {
                    // Alpha 255 gives 0 percent and alpha 0 gives 100. For example, 153 gives 100
                    // - 60 = 40, which reverses setTransparency.
                    nTransparencyValue = zcadTrans.Alpha;
                    // conver to ocad value
                    nTransparencyValue = (int)(100.0 - nTransparencyValue * 100.0 / 255.0);
                }
                return 0; // 0 eByAlpha
            }
            ZwSoft.ZwCAD.DatabaseServices.ObjectId layerId = new ZwSoft.ZwCAD.DatabaseServices.ObjectId();
            DBObject obj = null;
            ZwSoft.ZwCAD.DatabaseServices.LayerTable layerTable = null;
            // Fallback if the lookup throws: the empty catch leaves this current-entity
            // transparency in place, and the code below converts it.
            ZwSoft.ZwCAD.Colors.Transparency trans = curDb.Cetransparency;
            // get from sysvar
            try
            {
                // The layer table is opened for read outside a transaction and closed explicitly
                // on each exit from this block.
                obj = curDb.LayerTableId.Open(ZW.DatabaseServices.OpenMode.ForRead);
                if (null == obj)
                {
                    return -2;
                }
                layerTable = obj as ZwSoft.ZwCAD.DatabaseServices.LayerTable;
                if (null == layerTable)
                {
                    obj.Close();
                    return -2;
                }
                if (layerTable.Has(curLayerName))
                {
                    layerId = layerTable[curLayerName];
                    // The table is closed before GetTransparencyOfLayer opens the layer record.
                    layerTable.Close();
                    trans = this.GetTransparencyOfLayer(layerId);
                }
                else
                {
                    layerTable.Close();
                    return -2;
                }
            }
            catch
            {
            }
            if (trans.IsByAlpha)
            {
                nTransparencyValue = trans.Alpha;
                nTransparencyValue = (int)(100.0 - nTransparencyValue * 100.0 / 255.0);
            }
            return 0; // 0 eByAlpha
        }
        /// <summary>
        /// The return codes follow setTransparency: 0 from the layer lookup, 1 for ByBlock, 4 for a
        /// single dot, 2 for an explicit number, and -2 when there is no drawing or a value cannot
        /// be resolved. ByLayer and ByBlock are matched both in English and against the resource
        /// strings ID_RB4303 and ID_RB4304.
        /// </summary>
        public int getTransparencyInfo(out int nTransparencyValue)
        {
            nTransparencyValue = 0;
            int iMethod = -2;

            if (ZwDocNet.CurDwg() == null) return iMethod;

            if (this.inCreating())
            {
                string ocmtrans = Convert.ToString(ZwDocNet.GetSysVar("HPTRANSPARENCY"));
                string strHPTransparencyByLayer = SupportResourceUtil.GetString("ID_RB4303");
                string strHPTransparencyByBlock = SupportResourceUtil.GetString("ID_RB4304");
                if (string.Compare(ocmtrans, "ByLayer", true) == 0 ||
                    string.Compare(ocmtrans, strHPTransparencyByLayer, true) == 0)
                {
                    iMethod = getTransparencyEqualBylayer(out nTransparencyValue);
                }
                else if (string.Compare(ocmtrans, "ByBlock", true) == 0 ||
                    string.Compare(ocmtrans, strHPTransparencyByBlock, true) == 0)
                {
                    iMethod = 1;
                }
                else if (string.Compare(ocmtrans, ".", true) == 0)
                {
                    // A single dot defers to CETRANSPARENCY. In its -1 case the code is replaced
                    // by whatever getTransparencyEqualBylayer returns, so the result can end up 0
                    // or -2 instead of 4.
                    iMethod = 4;
                    // get from system variable CETRANSPARENCY
                    string ctrans = Convert.ToString(ZwDocNet.GetSysVar("CETRANSPARENCY"));
                    if (string.IsNullOrEmpty(ctrans))
                        return -2;
                    // ByBlock
                    if (string.Compare(ctrans, "-2", true) == 0)
                    {
                        nTransparencyValue = 0;
                    }
                    // ByLayer
                    else if (string.Compare(ctrans, "-1", true) == 0)
                    {
                        iMethod = getTransparencyEqualBylayer(out nTransparencyValue);
                    }
                    else
                    {
                        // Other CETRANSPARENCY strings are parsed as the percentage; text that
                        // Convert.ToInt16 cannot parse throws out of this method.
                        nTransparencyValue = Convert.ToInt16(ctrans);
                    }
                }
                else
                {
                    // Any other HPTRANSPARENCY value is treated as an explicit percentage. Nothing
                    // here catches a parse failure from Convert.ToInt16.
                    iMethod = 2;
                    nTransparencyValue = Convert.ToInt16(ocmtrans);
                }
            }
            else // get selected transparency
            {
                // For selected objects, the helper's codes 0 and 2 are treated as alpha values and
                // converted to percent. For example, 191 gives 100 - 74.9, which truncates to 25.
                iMethod = m_transparencyNet.GetDisplayTransparencyInfo(out nTransparencyValue);
                if (iMethod == 0 || iMethod == 2)
                {
                    nTransparencyValue = (int)(100.0 - nTransparencyValue * 100.0 / 255.0);
                }
            }
            return iMethod;
        }
        /// <summary>
        /// Returns a default-constructed Transparency when there is no drawing, the id is invalid,
        /// the object is not a layer record or reading throws. Whatever object was opened is closed
        /// in finally.
        /// </summary>
        public ZwSoft.ZwCAD.Colors.Transparency GetTransparencyOfLayer(ObjectId layerId)
        {
            ZwSoft.ZwCAD.Colors.Transparency trans = new ZwSoft.ZwCAD.Colors.Transparency();
            if (null == ZwDocNet.CurDwg() || layerId.IsValid == false) return trans;
            LayerTableRecord layerRecord = null;
            DBObject obj = null;
            try
            {
                obj = layerId.Open(ZW.DatabaseServices.OpenMode.ForRead);
                if (null != obj)
                    layerRecord = obj as ZwSoft.ZwCAD.DatabaseServices.LayerTableRecord;
                if (null != layerRecord)
                    trans = layerRecord.Transparency;
            }
            catch
            {
            }
            finally
            {
                if (null != obj)
                    obj.Close();
            }
            return trans;
        }
        /// <summary>
        /// Both gradient-color getters return null when their *Exist flag is false and otherwise
        /// convert the cached color.
        /// </summary>
        public LayerMetaInfo getGradientColorInfo1()
        {
            if (m_HatchInfo.GradientColor1Exist)
            {
                return ZwColorNet.GetColorInfoFromZcadColor(m_HatchInfo.m_dGradientColor1);
            }
            return null;
        }
        public LayerMetaInfo getGradientColorInfo2()
        {
            if (m_HatchInfo.GradientColor2Exist)
            {
                return ZwColorNet.GetColorInfoFromZcadColor(m_HatchInfo.m_dGradientColor2);
            }
            return null;
        }
        /// <summary>
        /// The gallery decides the type from the name. During creation HATCHTYPE is rewritten only
        /// when it disagrees with that type. The name then goes to GFNAME as a gallery index for
        /// gradients, or to HPNAME otherwise, with user-defined names stored as _USER. When
        /// editing, the change is sent as a -HATCHEDIT command line that starts with two ^C.
        /// </summary>
        public void setCurHatchPatternByName(string strName)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (string.IsNullOrEmpty(strName)) return;
            HatchInfo.HatchPatternFlags flag = m_PatternGallery.getHatchPatternFlagsByHatchName(strName);
            if (inCreating())
            {
                int htType = Convert.ToInt16(ZwDocNet.GetSysVar("HATCHTYPE"));
                if (flag == HatchInfo.HatchPatternFlags.eGradient)
                {
                    if (htType == 0)
                    {
                        ZwSoft.ZwCAD.ApplicationServices.Utilities.SetSysvarHATCHTYPE(1);
                    }
                    ZwDocNet.SetSysVar("GFNAME", m_PatternGallery.getCurrentGrandientIndexByName(strName));
                }
                else
                {
                    if (htType == 1)
                    {
                        ZwSoft.ZwCAD.ApplicationServices.Utilities.SetSysvarHATCHTYPE(0);
                    }
                    if (flag == HatchInfo.HatchPatternFlags.eUserDefined)
                        strName = "_USER";
                    ZwDocNet.SetSysVar("HPNAME", strName);
                }
                return;
            }
            // For a predefined pattern named ANSI31 the string becomes "^C^C_-HATCHEDIT _P ANSI31
            // " followed by two line feeds. Gradients put _G before the name, user-defined
            // patterns send three line feeds and solid sends none. A flag outside these four cases
            // leaves cmdPattern null, and the concatenation then adds only a trailing space.
            string sCmd = "^C^C_-HATCHEDIT _P";
            string cmdPattern = null;
            switch (flag)
            {
                case HatchInfo.HatchPatternFlags.eSolid:
                    cmdPattern = strName;
                    break;
                case HatchInfo.HatchPatternFlags.eGradient:
                    cmdPattern = strName;
                    cmdPattern = "_G " + cmdPattern;
                    cmdPattern += " \n\n";
                    break;
                case HatchInfo.HatchPatternFlags.ePattern:
                    cmdPattern = strName;
                    cmdPattern += " \n\n";
                    break;
                case HatchInfo.HatchPatternFlags.eUserDefined:
                    cmdPattern = strName;
                    cmdPattern += " \n\n\n";
                    break;
            }
            sCmd += " " + cmdPattern;
            ZwNetBase.ExecuteCommand(sCmd);
        }
        /// <summary>
        /// Uses the same two paths as setCurHatchPatternByName, but the type comes as a code: 0
        /// solid, 1 gradient, 2 pattern, 3 user-defined. The name is the gallery's current one for
        /// that type. During creation, codes outside 0-3 still switch HATCHTYPE to 0 but write no
        /// name.
        /// </summary>
        public void setCurHatchPattern(int iFlag)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                int htType = Convert.ToInt16(ZwDocNet.GetSysVar("HATCHTYPE"));
                if (iFlag == 1)
                {
                    if (htType == 0)
                    {
                        ZwSoft.ZwCAD.ApplicationServices.Utilities.SetSysvarHATCHTYPE(1);
                    }
                    // Gradients store the gallery's current gradient index in GFNAME instead of
                    // writing a name to HPNAME.
                    ZwDocNet.SetSysVar("GFNAME", m_PatternGallery.getCurrentGradientIndex());
                }
                else
                {
                    if (htType == 1)
                    {
                        ZwSoft.ZwCAD.ApplicationServices.Utilities.SetSysvarHATCHTYPE(0);
                    }
                    switch (iFlag)
                    {
                        case 0:
                            ZwDocNet.SetSysVar("HPNAME", m_PatternGallery.getCurrentSolidName());
                            break;
                        case 1:
                            break;
                        case 2:
                            ZwDocNet.SetSysVar("HPNAME", m_PatternGallery.getCurrentPatternName());
                            break;
                        case 3:
                            ZwDocNet.SetSysVar("HPNAME", m_PatternGallery.getCurrentUserDefinedName());
                            break;
                    }
                }
                return;
            }
            string sCmd = "^C^C_-HATCHEDIT _P";
            string cmdPattern = null;
            switch (iFlag)
            {
                case 0:
                    cmdPattern = m_PatternGallery.getCurrentSolidName();
                    break;
                case 1:
                    cmdPattern = m_PatternGallery.getCurrentGradientName();
                    cmdPattern = "_G " + cmdPattern;
                    cmdPattern += " \n\n";
                    break;
                case 2:
                    cmdPattern = m_PatternGallery.getCurrentPatternName();
                    cmdPattern += " \n\n";
                    break;
                case 3:
                    cmdPattern = m_PatternGallery.getCurrentUserDefinedName();
                    cmdPattern += " \n\n\n";
                    break;
            }
            sCmd += " " + cmdPattern;
            ZwNetBase.ExecuteCommand(sCmd);
        }
        /// <summary>
        /// The four color setters differ only in the slot code they pass to setHatchColor: 0
        /// pattern, 1 background, 2 and 3 the two gradient colors.
        /// </summary>
        public void setPatternColor(LayerMetaInfo info)
        {
            setHatchColor(info, 0);
        }
        public void setBackgroundColor(LayerMetaInfo info)
        {
            setHatchColor(info, 1);
        }
        public void setGradientColor1(LayerMetaInfo info)
        {
            setHatchColor(info, 2);
        }
        public void setGradientColor2(LayerMetaInfo info)
        {
            setHatchColor(info, 3);
        }
        /// <summary>
        /// Opens the color dialog seeded with the cached color for the slot; only the pattern slot
        /// passes true as the dialog's second argument. An unknown iFlag never opens the dialog,
        /// and a null result leaves everything unchanged.
        /// </summary>
        public void setColorFromColorDialog(int iFlag)
        {
            if (ZwDocNet.CurDwg() == null) return;
            ZwSoft.ZwCAD.Colors.Color orginColor = null;
            switch (iFlag)
            {
                case 0: // pattern
                    orginColor = m_HatchInfo.m_patternColor;
                    break;
                case 1: // background
                    orginColor = m_HatchInfo.m_backgroundColor;
                    break;
                case 2: // gradient color 0
                    orginColor = m_HatchInfo.m_dGradientColor1;
                    break;
                case 3: // gradient color 1:
                    orginColor = m_HatchInfo.m_dGradientColor2;
                    break;
            }
            ZwSoft.ZwCAD.Colors.Color selectedColor = null;
            switch (iFlag)
            {
                case 0:
                    selectedColor = ZwNetBase.GetColorFromColorDialog(orginColor, true);
                    break;
                case 1:
                case 2:
                case 3:
                    selectedColor = ZwNetBase.GetColorFromColorDialog(orginColor, false);
                    break;
            }
            if (null == selectedColor)
                return;
            // The dialog's color is converted to a LayerMetaInfo, so it reaches setHatchColor in
            // the same form as a palette pick.
            LayerMetaInfo info = ZwColorNet.GetColorInfoFromZcadColor(selectedColor);
            setHatchColor(info, iFlag);
        }
		/// <summary>
		/// Runs inside a document lock and a transaction because RemoveObjectsOnLockedLayer takes
		/// the transaction. It returns false and shows the exclusion message when any selected
		/// object lies on a locked layer. With nothing selected it returns true, and an abort after
		/// an exception keeps whatever value was set before it.
		/// </summary>
		public bool getHatchEntEditable()
		{
			ZwSoft.ZwCAD.ApplicationServices.Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			bool bEditable = true;
			using (doc.LockDocument())
			{			
				using (ZwSoft.ZwCAD.DatabaseServices.Transaction trans = doc.TransactionManager.StartTransaction())
				{
					try
					{
						if (ZwDocNet.IsObjectSelected())
						{
							int numLocked = 0;
							ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref numLocked);
							
							if (numLocked > 0)
							{
								bEditable = false;
								ZwDocNet.ExcludeObjectMessageBox(0, numLocked);
							}
						}

						trans.Commit();
						Utils.SynchZcadDisplay();
					}
					catch
					{
						trans.Abort();
					}
				}
			}
			return bEditable;
		}
        /// <summary>
        /// Common edit path for every setter outside creation mode. Under a document lock and one
        /// transaction, it drops locked objects and objects on locked layers from the selection and
        /// reports both counts. It then opens each remaining id for write and runs setter on those
        /// that are hatches. All edits commit together, or an exception anywhere aborts all of
        /// them; the setter's bool result is ignored.
        /// </summary>
        private void setSelectdHatchEnt(Func<ZwSoft.ZwCAD.DatabaseServices.Hatch, bool> setter)
        {
            ZwSoft.ZwCAD.ApplicationServices.Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                using (ZwSoft.ZwCAD.DatabaseServices.Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int numLocked = 0;
                            int numOnLocked = 0;
                            ZwDocNet.RemoveLockedObjects(trans, ref numLocked);
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref numOnLocked);
                            ZwDocNet.ExcludeObjectMessageBox(numLocked, numOnLocked);

                            foreach (ZwSoft.ZwCAD.DatabaseServices.ObjectId id in ZwDocNet.ImpliedSelection.GetObjectIds())
                            {
                                // Ids for which Utils.IsObjectsNotInLongTrans returns false are
                                // skipped without being opened.
                                if (Utils.IsObjectsNotInLongTrans(id))
                                {
                                    ZwSoft.ZwCAD.DatabaseServices.Hatch ent = trans.GetObject(id, ZW.DatabaseServices.OpenMode.ForWrite) as ZwSoft.ZwCAD.DatabaseServices.Hatch;
                                    if (null == ent)
                                        continue;
                                    setter(ent);
                                }
                            }
                        }
                        else
                        {
                            // With nothing selected no entity changes; this call is the only
                            // action, and the empty transaction still commits.
                            Utils.IsSelectObjectsInPickFirst();
                        }
                        trans.Commit();
                        Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }
        /// <summary>
        /// info must carry a ZwCAD Color in zcColor, or the call does nothing. During creation the
        /// color is written as a string to the system variable for the slot. Names matching either
        /// resource string, ID_RB4387 or ID_RB4405, become a single dot. Otherwise the color is
        /// applied to each selected hatch through setSelectdHatchEnt.
        /// </summary>
        private void setHatchColor(LayerMetaInfo info, int iFlag)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (null == info || !(info.zcColor is ZwSoft.ZwCAD.Colors.Color))
                return;
            if (inCreating())
            {
                string zcolor = null;
                string strCTByLayer = SupportResourceUtil.GetString("ID_RB4387");
                string strCTByBlock = SupportResourceUtil.GetString("ID_RB4405");
                if (string.Compare(info.ColorName, strCTByBlock, true) == 0 ||
                    string.Compare(info.ColorName, strCTByLayer, true) == 0)
                {
                    zcolor = ".";
                }
                else
                {
                    zcolor = ZwSoft.ZwCAD.ApplicationServices.Utilities.ZcCmColorToString(info.zcColor as ZwSoft.ZwCAD.Colors.Color);
                }
                // A null or empty string from the conversion writes nothing.
                if (!string.IsNullOrEmpty(zcolor))
                {
                    switch (iFlag)
                    {
                        case 0: // pattern color
                            ZwDocNet.SetSysVar("HPCOLOR", zcolor);
                            break;
                        case 1: // background color
                            ZwDocNet.SetSysVar("HPBACKGROUNDCOLOR", zcolor);
                            break;
                        case 2: // gradient color1
                            ZwDocNet.SetSysVar("GFCLR1", zcolor);
                            break;
                        case 3: // gradient color2
                            ZwDocNet.SetSysVar("GFCLR2", zcolor);
                            break;
                    }
                }
                return;
            }
            setSelectdHatchEnt(v =>
            {
                if (iFlag == 0) // pattern color
                {
                    v.Color = info.zcColor as ZwSoft.ZwCAD.Colors.Color;
                }
                else if (iFlag == 1) // background color
                {
                    v.BackgroundColor = info.zcColor as ZwSoft.ZwCAD.Colors.Color;
                }
                else
                {
                    // The gradient slots only change gradient hatches that report exactly two
                    // colors. Each new GradientColor keeps the old slot's Value and replaces only
                    // its color.
                    if (v.IsGradient)
                    {
                        ZwSoft.ZwCAD.DatabaseServices.GradientColor[] gradientColors = v.GetGradientColors();
                        if (gradientColors.Length == 2)
                        {
                            if (iFlag == 2) // gradient color1
                            {
                                ZwSoft.ZwCAD.DatabaseServices.GradientColor gradColor = new ZwSoft.ZwCAD.DatabaseServices.GradientColor(info.zcColor as ZwSoft.ZwCAD.Colors.Color, gradientColors[0].Value);
                                gradientColors[0] = gradColor;
                                v.SetGradientColors(gradientColors);
                                // One-color mode is judged from the cached m_HatchInfo, not from
                                // the entity. When it holds, setShadeTintValueAndColor2 is run
                                // again with the hatch's current ShadeTintValue after the first
                                // color changes.
                                if (this.m_HatchInfo.GradientOneColorModeExist &&
                                    m_HatchInfo.m_bGradientOneColorMode == true)
                                {
                                    v.setShadeTintValueAndColor2(v.ShadeTintValue);
                                }
                            }
                            else if (iFlag == 3) // gradient color2
                            {
                                ZwSoft.ZwCAD.DatabaseServices.GradientColor gradColor = new ZwSoft.ZwCAD.DatabaseServices.GradientColor(info.zcColor as ZwSoft.ZwCAD.Colors.Color, gradientColors[1].Value);
                                gradientColors[1] = gradColor;
                                v.SetGradientColors(gradientColors);
                            }
                        }
                    }
                }

                return true;
            });
        }
        /// <summary>
        /// Describes the current layer (Clayer). The returned name is the resource string ID_RB4405
        /// rather than the layer's own name, and setHatchLayer recognises it and turns it back into
        /// a single dot for HPLAYER.
        /// </summary>
        public LayerInfo getLayerInfoUseCur()
        {
            if (ZwDocNet.CurDwg() == null) return null;
            LayerInfo findinfo = null;
            ObjectId layerId = ZwDocNet.CurDwg().Clayer;
            LayerTableRecord layerRecord = null;
            try
            {
                DBObject obj = layerId.Open(ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                if (null == obj)
                    return findinfo;
                layerRecord = obj as ZwSoft.ZwCAD.DatabaseServices.LayerTableRecord;
                if (null == layerRecord)
                {
                    obj.Close();
                    return findinfo;
                }

                findinfo = new LayerInfo();
                ZwSoft.ZwCAD.Colors.Color clr = null;
                // TILEMODE 0 means a layout is active; there the color comes from the current
                // viewport's overrides for the layer instead of from the layer itself.
                bool bInLayout = (Convert.ToInt32(ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("TILEMODE")) == 0);
                if (bInLayout)
                {
                    clr = layerRecord.GetViewportOverrides(ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId).Color;
                }
                else
                {
                    clr = layerRecord.Color;
                }
                // Index 7 and index 255 are replaced with plain black in a layout and plain white
                // in model space before the swatch is built.
                if (clr.ColorIndex == 7 || clr.ColorIndex == 255)
                {
                    if (bInLayout)
                        clr = ZwSoft.ZwCAD.Colors.Color.FromRgb(0, 0, 0);
                    else
                        clr = ZwSoft.ZwCAD.Colors.Color.FromRgb(255, 255, 255);
                }

                findinfo.LayerColor = System.Windows.Media.Color.FromArgb(clr.ColorValue.A,
                    clr.ColorValue.R,
                    clr.ColorValue.G,
                    clr.ColorValue.B);
                findinfo.ObjectId = layerId;
                findinfo.LayerName = SupportResourceUtil.GetString("ID_RB4405");
            }
            catch
            {
            }
            finally
            {
                // Only a layer record is closed here; an object that turned out not to be a layer
                // record was already closed above.
                if (null != layerRecord)
                    layerRecord.Close();
            }
            return findinfo;
        }
        /// <summary>
        /// Returns null for a null or invalid id, with no drawing, or when the id is not a layer
        /// record. If a read throws after findinfo is created, the empty catch returns a partly
        /// filled LayerInfo.
        /// </summary>
        public LayerInfo getLayerInfoById(ObjectId layerId)
        {
            if (layerId == ZwSoft.ZwCAD.DatabaseServices.ObjectId.Null || layerId.IsValid == false)
                return null;
            if (null == ZwDocNet.CurDwg()) return null;
            LayerTableRecord layerRecord = null;
            LayerInfo findinfo = null;
            try
            {
                DBObject obj = layerId.Open(ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                if (null == obj)
                    return findinfo;
                layerRecord = obj as ZwSoft.ZwCAD.DatabaseServices.LayerTableRecord;
                if (null == layerRecord)
                {
                    obj.Close();
                    return findinfo;
                }

                findinfo = new LayerInfo();
                bool bOverrides = false;
                ZwSoft.ZwCAD.Colors.Color clr = null;
                bool bInLayout = (Convert.ToInt32(ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("TILEMODE")) == 0);
                if (bInLayout)
                {
                    clr = layerRecord.GetViewportOverrides(ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId).Color;
                    // Override state is only checked in a layout; in model space IsOverride stays
                    // false.
                    bOverrides = layerRecord.HasViewportOverrides(ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId);
                }
                else
                {
                    clr = layerRecord.Color;
                }
                if (clr.ColorIndex == 7 || clr.ColorIndex == 255)
                {
                    if (bInLayout)
                        clr = ZwSoft.ZwCAD.Colors.Color.FromRgb(0, 0, 0);
                    else
                        clr = ZwSoft.ZwCAD.Colors.Color.FromRgb(255, 255, 255);
                }

                findinfo.LayerColor = System.Windows.Media.Color.FromArgb(clr.ColorValue.A,
                   clr.ColorValue.R,
                   clr.ColorValue.G,
                   clr.ColorValue.B);
                findinfo.ObjectId = layerId;
                findinfo.LayerName = layerRecord.Name;
                findinfo.IsSwitchOn = !layerRecord.IsOff;
                findinfo.IsFrozen = layerRecord.IsFrozen;
                findinfo.IsLocked = layerRecord.IsLocked;
                findinfo.IsModified = layerRecord.IsModified;
                findinfo.IsOverride = bOverrides;
                findinfo.IsLayFrozen = ZwDocNet.IsVpFrozen(layerRecord);
            }
            catch
            {
            }
            finally
            {
                if (null != layerRecord)
                    layerRecord.Close();
            }
            return findinfo;
        }
        /// <summary>
        /// The layer table indexer is used without Has, so if it throws for a name the empty catch
        /// turns that into null. The table stays open for read until getLayerInfoById has returned,
        /// because finally runs after the return expression is evaluated.
        /// </summary>
        public LayerInfo getLayerInfoByName(string layerName)
        {
            ZwSoft.ZwCAD.DatabaseServices.Database curDB = ZwDocNet.CurDwg();
            if (null == curDB) return null;
            ZwSoft.ZwCAD.DatabaseServices.LayerTable layerTable = null;
            try
            {
                DBObject obj = curDB.LayerTableId.Open(ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                if (null == obj)
                    return null;
                layerTable = obj as ZwSoft.ZwCAD.DatabaseServices.LayerTable;
                if (null == layerTable)
                {
                    obj.Close();
                    return null;
                }
                ObjectId layerId = layerTable[layerName];
                return this.getLayerInfoById(layerId);
            }
            catch
            {
            }
            finally
            {
                if (null != layerTable)
                    layerTable.Close();
            }
            return null;
        }
        /// <summary>
        /// Answers only during creation: an HPLAYER of a single dot means the current layer, and
        /// any other value is looked up by name. In editing mode the method returns null.
        /// </summary>
        public LayerInfo getCurLayerInfo()
        {
            if (ZwDocNet.CurDwg() == null) return null;
            if (this.inCreating())
            {
                LayerInfo findinfo = null;
                string curLayerName = Convert.ToString(ZwDocNet.GetSysVar("HPLAYER"));
                if (string.Compare(curLayerName, ".", true) == 0)
                {
                    findinfo = getLayerInfoUseCur();
                }
                else
                {
                    findinfo = getLayerInfoByName(curLayerName);
                }
                return findinfo;
            }
            return null;
        }
        /// <summary>
        /// Writes HPLAYER only during creation and maps the ID_RB4405 name from getLayerInfoUseCur
        /// back to a single dot. It returns true in both modes and never changes selected hatches.
        /// </summary>
        public bool setHatchLayer(LayerInfo info)
        {
            if (ZwDocNet.CurDwg() == null) return false;
            if (inCreating())
            {
                string curLayerName = ".";
                string strUsedLayer = SupportResourceUtil.GetString("ID_RB4405");
                if (string.Compare(info.LayerName, strUsedLayer, true) == 0)
                {
                    curLayerName = ".";
                }
                else
                {
                    curLayerName = info.LayerName;
                }
                ZwDocNet.SetSysVar("HPLAYER", curLayerName);
                return true;
            }
            return true;
        }
        /// <summary>
        /// When selected hatches are switched to one-color mode, setShadeTintValueAndColor2 runs
        /// again with their existing tint; switching the mode off only clears the flag.
        /// </summary>
        public void setGradientOneColorMode(Boolean bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("GFCLRSTATE", (bValue) ? 1 : 0);
                return;
            }
            setSelectdHatchEnt(v =>
            {
                v.GradientOneColorMode = bValue;
                                
                if(bValue == true)
                {
                    v.setShadeTintValueAndColor2(v.ShadeTintValue);
                }
                return true;
            });
        }
        /// <summary>
        /// Takes degrees and stores radians, so 45 becomes about 0.7854. In creation mode HPANG is
        /// written only when the new value differs from the stored one by more than double.Epsilon.
        /// </summary>
        public void setHatchPatternAngle(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                double oldValue = Convert.ToDouble(ZwDocNet.GetSysVar("HPANG"));
                dValue = dValue * Math.PI / 180.0;
                if (Math.Abs(oldValue - dValue) > double.Epsilon)
                {
                    ZwDocNet.SetSysVar("HPANG", dValue);
                }
                return;
            }
            setSelectdHatchEnt(v =>
            {
                v.PatternAngle = dValue * Math.PI / 180.0;
                return true;
            });
        }
        /// <summary>
        /// Uses the same conversion and the same targets as setHatchPatternAngle (HPANG or
        /// PatternAngle), but writes HPANG without comparing it to the old value.
        /// </summary>
        public void setHatchUserAngle(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                dValue = dValue * Math.PI / 180.0;
                ZwDocNet.SetSysVar("HPANG", dValue);
                return;
            }
            setSelectdHatchEnt(v =>
            {
                v.PatternAngle = dValue * Math.PI / 180.0;
                return true;
            });
        }
        /// <summary>
        /// Degrees go in and radians go to GFANG or GradientAngle, so 90 becomes about 1.5708.
        /// </summary>
        public void setHatchGradientAngle(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                dValue = dValue * Math.PI / 180.0;
                ZwDocNet.SetSysVar("GFANG", dValue);
                return;
            }
            setSelectdHatchEnt(v =>
            {   
                v.GradientAngle = dValue * Math.PI / 180.0;
                return true;
            });

        }
        /// <summary>
        /// The input is a percentage, clamped to 0-100 and then scaled to 0-1 before either target
        /// sees it. For example, 150 becomes 1.0 and -5 becomes 0, and getGradientTint multiplies
        /// by 100 on the way back.
        /// </summary>
        public void setHatchGradientTint(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (dValue < 0)
            {
                dValue = 0;
            }
            if (dValue > 100)
            {
                dValue = 100;
            }
            dValue = dValue / 100;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("GFCLRLUM", dValue);
                return;
            }

            setSelectdHatchEnt(v =>
            {
                v.setShadeTintValueAndColor2((float)dValue);
                return true;
            });
        }
        /// <summary>
        /// Space and scale values pass through without any range check in either mode.
        /// </summary>
        public void setHatchSpace(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPSPACE", dValue);
                return;
            }

            setSelectdHatchEnt(v =>
            {
                v.PatternSpace = dValue;
                return true;
            });
        }
        public void setHatchScale(double dValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPSCALE", dValue);
                return;
            }

            setSelectdHatchEnt(v =>
            {
                v.PatternScale = dValue;
                return true;
            });
        }
        /// <summary>
        /// Codes 0-2 are island styles; in creation mode they also set HPISLANDDETECTIONMODE to 1,
        /// and any other code, such as 3, sets it to 0. For selected hatches, codes outside 0-2
        /// leave HatchStyle unchanged, although the edit transaction still runs.
        /// </summary>
        public void setHatchIslandDetectionMode(int iValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                if (iValue >= 0 && iValue <= 2)
                {
                    ZwDocNet.SetSysVar("HPISLANDDETECTION", iValue);
                    ZwDocNet.SetSysVar("HPISLANDDETECTIONMODE", 1);
                }
                else
                {
                    ZwDocNet.SetSysVar("HPISLANDDETECTIONMODE", 0);
                }
                return;
            }

            setSelectdHatchEnt(v =>
            {
                if (iValue >= 0 && iValue <= 2)
                {
                    // The code is cast straight to HatchStyle, the reverse of the integer that
                    // GetHatchInfoOfSelectedObjects stores.
                    HatchStyle pStyle = (HatchStyle)iValue;
                    v.HatchStyle = pStyle;
                }
                return true;
            });
        }
        /// <summary>
        /// Handles creation mode only and writes only codes 0-4; selected hatches are never changed
        /// by this method.
        /// </summary>
        public void setHatchDrawOrder(int iValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                if (iValue >= 0 && iValue <= 4)
                {
                    ZwDocNet.SetSysVar("HPDRAWORDER", iValue);
                }
                return;
            }
        }
        /// <summary>
        /// Applies in both modes. The variable is set inside a locked document and a transaction,
        /// which is aborted if setting it throws.
        /// </summary>
        public void setHpInherit(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            ZwSoft.ZwCAD.ApplicationServices.Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                using (ZwSoft.ZwCAD.DatabaseServices.Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        ZwDocNet.SetSysVar("HPINHERIT", (bValue) ? 1 : 0);
                        trans.Commit();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }
        /// <summary>
        /// Writes HPRELATIVEPS only in creation mode; with selected hatches the call has no effect.
        /// </summary>
        public void setRelativeToPaperSpace(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwSoft.ZwCAD.ApplicationServices.Utilities.SetSysvarHPRELATIVEPS((bValue) ? 1 : 0);
                return;
            }
        }
        public void setUserDefinedDouble(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPDOUBLE", (bValue) ? 1 : 0);
                return;
            }

            setSelectdHatchEnt(v =>
            {
                v.PatternDouble = bValue;
                return true;
            });
        }
        /// <summary>
        /// From here on, the ref getters read only the cache, so they reflect the last
        /// calcHatchInfo. bExist tells whether the value can be used, and the returned value should
        /// be ignored when it is false.
        /// </summary>
        public bool getUserDefinedDouble(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternDoubleExist;
            return m_HatchInfo.m_bPatternDouble;
        }

        public void setGradientShift(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("GFSHIFT", (bValue) ? 1 : 0);
                return;
            }
            // Entities get exactly 1.0 or 0.0, which GetHatchInfoOfSelectedObjects reads back
            // through its float.Epsilon test.
            setSelectdHatchEnt(v =>
            {
                v.GradientShift = bValue ? 1.0f : 0.0f;
                return true;
            });
        }

        public void setAssociative(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPASSOC", bValue ? 1 : 0);
                return;
            }

            setSelectdHatchEnt(v =>
            {
                v.Associative = bValue;
                return true;
            });
        }

        public void setAnnotative(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPANNOTATIVE", bValue ? 1 : 0);
                return;
            }

            // Utils.updateHatchDefLineList receives the old and new annotative state before the
            // flag changes. If it throws, the error is ignored and the flag is still set.
            setSelectdHatchEnt(v =>
            {
                try
                {
                    bool bOldAnno = (v.Annotative == AnnotativeStates.True);
                    Utils.updateHatchDefLineList(v,bOldAnno, bValue);
                }
                catch
                {
                }

                v.Annotative = (bValue)
                ? ZwSoft.ZwCAD.DatabaseServices.AnnotativeStates.True
                : ZwSoft.ZwCAD.DatabaseServices.AnnotativeStates.False;
                return true;
            });
        }

        /// <summary>
        /// Writes HPSEPARATE only in creation mode; selected hatches are not changed.
        /// </summary>
        public void setSeparate(bool bValue)
        {
            if (ZwDocNet.CurDwg() == null) return;
            if (inCreating())
            {
                ZwDocNet.SetSysVar("HPSEPARATE", (bValue) ? 1 : 0);
                return;
            }
        }

        public bool getSeparate(ref bool bExist)
        {
            bExist = m_HatchInfo.SeparateExist;
            return  m_HatchInfo.m_bSeparate;
        }

        public HatchInfo.HatchPatternFlags getHatchPatternType(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternTypeExist;
            return m_HatchInfo.m_PatternType;
        }

        public bool getGradientOneColorMode(ref bool bExist)
        {
            bExist = m_HatchInfo.GradientOneColorModeExist;
            return m_HatchInfo.m_bGradientOneColorMode;
        }

        public bool isAssociative(ref bool bExist)
        {
            bExist = m_HatchInfo.AssociativeExist;
            return m_HatchInfo.m_bAssociative;
        }

        public bool isAnnotative(ref bool bExist)
        {
            bExist = m_HatchInfo.AnnotativeExist;
            return m_HatchInfo.m_bAnnotative;
        }

        public bool isGradientShift(ref bool bExist)
        {
            bExist = m_HatchInfo.GradientShiftExist;
            return m_HatchInfo.m_bGradientShift;
        }

        public string getPatternName(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternNameExist;
            return m_HatchInfo.m_strPatternName;
        }

        public double getPatternScale(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternScaleExist;
            return m_HatchInfo.m_dPatternScale;
        }

        public double getPatternSpace(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternSpaceExist;
            return m_HatchInfo.m_dPatternSpace;
        }

        /// <summary>
        /// getPatternAngle and getUserAngle read the same radian field and convert it to degrees,
        /// so 0.5236 becomes about 30.
        /// </summary>
        public double getPatternAngle(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternAngleExist;
            return m_HatchInfo.m_dPatternAngle * 180.0 / Math.PI;
        }

        public double getUserAngle(ref bool bExist)
        {
            bExist = m_HatchInfo.PatternAngleExist;
            return m_HatchInfo.m_dPatternAngle * 180.0 / Math.PI;
        }

        public double getGradientAngle(ref bool bExist)
        {
            bExist = m_HatchInfo.GradientAngleExist;
            return m_HatchInfo.m_dGradientAngle * 180.0 / Math.PI;
        }

        /// <summary>
        /// Already a percentage, because both calcHatchInfo paths multiply the 0-1 tint by 100.
        /// </summary>
        public double getGradientTint(ref bool bExist)
        {
            bExist = m_HatchInfo.TintValueExist;
            return m_HatchInfo.m_dTintValue;
        }

        /// <summary>
        /// Returns -1 when DrawOrderExist is false. m_iDrawOrder is assigned in this class only by
        /// the system-variable path.
        /// </summary>
        public int getCurrentDrawOrder(ref bool bExist)
        {
            bExist = m_HatchInfo.DrawOrderExist;
            if (bExist)
                return m_HatchInfo.m_iDrawOrder;
            return -1;
        }

        /// <summary>
        /// Returns 0-3 when known, where 3 is what GetHatchInfoOfSysvars stores when the detection
        /// mode is off. Any other stored value, or an unknown one, gives -1.
        /// </summary>
        public int getCurrentIslandDetection(ref bool bExist)
        {
            bExist =  m_HatchInfo.IslandDetectionExist;
            if (bExist)
            {
                if(m_HatchInfo.m_iIslandDetection >= 0 && 
                   m_HatchInfo.m_iIslandDetection <= 3)
                    return m_HatchInfo.m_iIslandDetection;
            }
			return -1;
        }
    }
}
