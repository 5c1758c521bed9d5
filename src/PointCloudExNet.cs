/*
 * Connects the point cloud panel to the current drawing: cropping state, display system variables,
 * transparency, stylization, perspective and color schemes. Most getters first check
 * ZwDocNet.CurDwg and return a fixed fallback (false, 0, -1, an empty list or eInvalid) when no
 * drawing is open. They then read either a system variable through ZwDocNet or a value from
 * ZwSoft.ZwCAD.ApplicationServices.Utilities. System-variable setters only lock the active
 * document around the write. Setters that act on the selection also open a transaction, call
 * RemoveObjectsOnLockedLayer and report the count through ExcludeObjectMessageBox before applying
 * the change. Transparency goes through the one ZwTransparencyNet held per instance, converting
 * between percentages and 0-255 alpha in both directions.
 */
using System;
using System.Collections.Generic;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.GraphicsSystem;

namespace GarreBex
{
    public class ZwPointCloudExNet
    {
        public bool NeedSetValue { set; get; }

        public ZwPointCloudExNet()
        {
            NeedSetValue = false;
        }

        #region 参考剪裁
        /// <summary>
        /// True when the Utilities cropping count is above zero; the count itself is not returned.
        /// </summary>
        public bool findCurrentCrop()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return false;
            }
            if (ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCroppingCount() > 0)
            {
                return true;
            }
            return false;
        }

        public List<ZwPointCloudExCropInfo> getCropStateInfoList()
        {
            List<ZwPointCloudExCropInfo> listCropInfo = new List<ZwPointCloudExCropInfo>();
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return listCropInfo;
            }
            List<string> listCropName = ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCropStateNameList();
            // Null names are skipped; each remaining name becomes an entry holding only CropName,
            // in the order Utilities lists them.
            foreach (string cropName in listCropName)
            {
                if (cropName != null)
                {
                    ZwPointCloudExCropInfo info = new ZwPointCloudExCropInfo();
                    info.CropName = cropName;
                    listCropInfo.Add(info);
                }
            }
            return listCropInfo;
        }

        /// <summary>
        /// Returns the int from Utilities unchanged, or -1 when no drawing is open.
        /// </summary>
        public int getCurrentCropStateName()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return -1;
            }
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCurrentCropStateName();
        }

        /// <summary>
        /// Passes the name straight through, with no drawing check or document lock.
        /// </summary>
        public void setCurrentCropStateName(string strName)
        {
            ZwSoft.ZwCAD.ApplicationServices.Utilities.SetPointCloudCurrentCropStateName(strName);
        }

        public bool getCropShow()
        {
            // Unlike the neighbouring getters, this does not check for an open drawing.
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCropShow();
        }

        public void setCropShow(bool bValue)
        {
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = doc.TransactionManager;
                using (Transaction trans = tm.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int nLockLayerNum = 0;
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref nLockLayerNum);
                            ZwDocNet.ExcludeObjectMessageBox(0, nLockLayerNum);
                            // The flag is set only when no objects on locked layers were counted;
                            // otherwise the transaction is still committed with nothing set. With
                            // no selection, the count is never taken and nothing is set either.
                            if (0 == nLockLayerNum)
                            {
                                ZwSoft.ZwCAD.ApplicationServices.Utilities.SetPointCloudCropShow(bValue);
                            }
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        // Exceptions abort the transaction and are not rethrown.
                        trans.Abort();
                    }
                }
            }
        }

        public bool getCroppingInvert()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return false;
            }
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCroppingInvert();
        }

        /// <summary>
        /// Same selection check, locked-layer gate and transaction handling as setCropShow, applied
        /// to the invert flag.
        /// </summary>
        public void setCroppingInvert(bool bValue)
        {
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = doc.TransactionManager;
                using (Transaction trans = tm.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int nLockLayerNum = 0;
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref nLockLayerNum);
                            ZwDocNet.ExcludeObjectMessageBox(0, nLockLayerNum);
                            if (0 == nLockLayerNum)
                            {
                                ZwSoft.ZwCAD.ApplicationServices.Utilities.SetPointCloudCroppingInvert(bValue);
                            }
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }
        #endregion
        #region 点云设置

        public void setPointCloudVisible(bool bValue)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                // The document lock is held only around the system-variable write, stored as 1 or
                // 0.
                ZwDocNet.SetSysVar("POINTCLOUDDISPLAY", (bValue ? 1 : 0));
            }
        }

        public int getPointCloudPointSize()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return 0;
            }
            // Convert.ToInt16 narrows the value before it widens back to int, so a value outside
            // the short range would throw OverflowException instead of being returned.
            return System.Convert.ToInt16(ZwDocNet.GetSysVar("PointCloudPointSize"));
        }

        public void setPointCloudPointSize(int iValue)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwDocNet.SetSysVar("PointCloudPointSize", iValue);
            }
        }

        public int getPointCloudLOD()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return 0;
            }
            return System.Convert.ToInt16(ZwDocNet.GetSysVar("PointCloudLod"));
        }

        public void setPointCloudLOD(int iValue)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwDocNet.SetSysVar("PointCloudLod", iValue);
            }
        }

        public PointCloudBoundary getPointCloudBoundary()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return PointCloudBoundary.eInvalid;
            }
            // Any value other than 0, 1 or 2 leaves eValue at eInvalid, the same result as having
            // no drawing.
            short val = System.Convert.ToInt16(ZwDocNet.GetSysVar("PointCloudBoundary"));
            PointCloudBoundary eValue = PointCloudBoundary.eInvalid;
            switch (val)
            {
                case (int)PointCloudBoundary.eNoBoundary:
                    eValue = PointCloudBoundary.eNoBoundary;
                    break;
                case (int)PointCloudBoundary.eOnlyWhenSelected:
                    eValue = PointCloudBoundary.eOnlyWhenSelected;
                    break;
                case (int)PointCloudBoundary.eAlways:
                    eValue = PointCloudBoundary.eAlways;
                    break;
            }
            return eValue;
        }

        public void setPointCloudBoundary(PointCloudBoundary eValue)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            int val = -1;
            switch (eValue)
            {
                case PointCloudBoundary.eNoBoundary:
                    val = (int)PointCloudBoundary.eNoBoundary;
                    break;
                case PointCloudBoundary.eOnlyWhenSelected:
                    val = (int)PointCloudBoundary.eOnlyWhenSelected;
                    break;
                case PointCloudBoundary.eAlways:
                    val = (int)PointCloudBoundary.eAlways;
                    break;
            }
            // val stays -1 for eInvalid or any cast-in value outside the three named members, and
            // the method returns without writing the variable.
            if (val < 0)
            {
                return;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwDocNet.SetSysVar("PointCloudBoundary", val);
            }
        }

        /// <summary>
        /// The members other than eInvalid equal the raw PointCloudBoundary variable values.
        /// eInvalid has no case in either switch: reading maps unknown values to it, and writing it
        /// does nothing.
        /// </summary>
        public enum PointCloudBoundary
        {
            eInvalid = -1,
            eNoBoundary=0,
            eOnlyWhenSelected=1,
            eAlways=2,
        };
        #endregion
        #region 透明度设置
        /// <summary>
        /// One converter per ZwPointCloudExNet instance, shared by getTransparencyInfo and
        /// setTransparency.
        /// </summary>
        ZwTransparencyNet m_transparencyNet = new ZwTransparencyNet();

        public int getTransparencyInfo(out int nTransparencyValue)
        {
            nTransparencyValue = 0;
            // -2 marks no open drawing; otherwise the state is whatever GetDisplayTransparencyInfo
            // returns.
            int nTransparencyInfoState = -2;
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return nTransparencyInfoState;
            }
            nTransparencyInfoState = m_transparencyNet.GetDisplayTransparencyInfo(out nTransparencyValue);
            // Only states 0 and 2 have their value converted, from 0-255 alpha to a reversed 0-100
            // percentage, then truncated. Alpha 255 gives 0, and alpha 127 gives 100 - 49.8 =
            // 50.2, then 50. For other states, nTransparencyValue is left as the converter
            // returned it.
            if (0 == nTransparencyInfoState || 2 == nTransparencyInfoState)
            {
                double dValue = 100d - nTransparencyValue * 100d / 255d;
                nTransparencyValue = (int)dValue;
            }

            return nTransparencyInfoState;
        }

        public void setTransparency(int iMethod, int iValue = 0)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            ZwSoft.ZwCAD.Colors.Transparency transparency = new ZwSoft.ZwCAD.Colors.Transparency();

            // Any iMethod other than by-layer or by-block is treated as an explicit percentage in
            // iValue; for the first two, iValue is ignored.
            if (iMethod == (int)TransparencyMethod.kByLayer)
            {
                transparency.SetMethod(TransparencyMethod.kByLayer);
            }
            else if (iMethod == (int)TransparencyMethod.kByBlock)
            {
                transparency.SetMethod(TransparencyMethod.kByBlock);
            }
            else
            {
                // Integer arithmetic: 50 gives 50 * 255 / 100 = 127, which getTransparencyInfo
                // reads back as 50, and 0 gives 255. Only 0 to 100 fit a byte: 101 gives -2 and -1
                // gives 257, and Convert.ToByte throws OverflowException for both.
                iValue = (100 - iValue) * 255 / 100;
                byte alpha = System.Convert.ToByte(iValue);
                transparency.SetAlpha(alpha);
            }

            m_transparencyNet.SetTransparency(transparency);
        }
        #endregion
        #region 点云着色
        public int getStylizationType()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                // 0 is the fallback when no drawing is open.
                return 0;
            }
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudStylizationType();
        }

        public void setStylizationType(int iType)
        {
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = doc.TransactionManager;
                using (Transaction trans = tm.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int nLockLayerNum = 0;
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref nLockLayerNum);
                            ZwDocNet.ExcludeObjectMessageBox(0, nLockLayerNum);
                            // Unlike setCropShow, the locked-layer count does not gate this call;
                            // the type is applied whenever something is selected.
                            ZwSoft.ZwCAD.ApplicationServices.Utilities.SetPointCloudStylizationType(iType);
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }
        #endregion
        #region 透明投影可用性检查
        /// <summary>
        /// Reads CVPORT to find the active viewport, then asks the document's graphics manager for
        /// that viewport's view. A missing drawing, document, manager or view yields false, as does
        /// a view that is not perspective.
        /// </summary>
        public bool IsCurrentInPerspectiveMode()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return false;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return false;
            }
            int cvport = System.Convert.ToInt32(ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CVPORT"));

            Manager graphicsManager = doc.GraphicsManager;
            if (null == graphicsManager)
            {
                return false;
            }
            View currentView = graphicsManager.GetCurrentZcGsView(cvport);
            if (null != currentView)
            {
                if (currentView.IsPerspective)
                {
                    return true;
                }
            }
            return false;
        }
        public void setPerspective(bool bValue)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                // Writes PERSPECTIVE as 1 or 0 under a document lock, without consulting
                // IsCurrentInPerspectiveMode first.
                ZwDocNet.SetSysVar("PERSPECTIVE", bValue ? 1 : 0);
            }
        }
        public int getCanStylizationType()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return 0;
            }

            // Returns the Utilities value as is, or 0 with no drawing, the same fallback as
            // getStylizationType.
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetPointCloudCanStylizationType();
        }
        #endregion
        #region 快捷点云着色方案
        public bool getColorSchemeComboCurrentState(out PointCloudColorSchemeInfo info)
        {
            string schemeName;
            string guid;
            bool bOriginalColorGuid;
            bool schemeState=ZwSoft.ZwCAD.ApplicationServices.Utilities.GetColorSchemeComboCurrentState(out schemeName, out guid,out bOriginalColorGuid);
            // When the host flags the current scheme as the original-color one, its name is
            // replaced by the localized resource string ID_RB4310 and the guid is kept.
            if (bOriginalColorGuid)
            {
                schemeName = SupportResourceUtil.GetString("ID_RB4310");
            }
            // info is always created and filled, whatever state is returned.
            info=new PointCloudColorSchemeInfo();
            info.SchemeName = schemeName;
            info.Guid=guid;
            return schemeState;
        }

        public void setPointCloudColorScheme(string strGuid)
        {
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = doc.TransactionManager;
                using (Transaction trans = tm.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int nLockLayerNum = 0;
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref nLockLayerNum);
                            ZwDocNet.ExcludeObjectMessageBox(0, nLockLayerNum);
                            // As in setStylizationType, objects excluded on locked layers do not
                            // stop the scheme from being applied to a non-empty selection.
                            ZwSoft.ZwCAD.ApplicationServices.Utilities.SetPointCloudColorScheme(strGuid);
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }

        public List<PointCloudColorSchemeInfo> getColorSchemeList()
        {
            List<PointCloudColorSchemeInfo> infoList = new List<PointCloudColorSchemeInfo>();
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return infoList;
            }

            string[] arySchemeName = null;
            string[] aryGuid = null;
            // Both arrays are read only when the host call returns true; otherwise the list stays
            // empty.
            if (ZwSoft.ZwCAD.ApplicationServices.Utilities.GetColorSchemeShowInCombo(ref arySchemeName, ref aryGuid))
            {
                int nLength = arySchemeName.Length;

                for (int i = 0; i < nLength; i++)
                {
                    PointCloudColorSchemeInfo colorInfo = new PointCloudColorSchemeInfo();
                    colorInfo.SchemeName = arySchemeName[i];
                    // Names and guids are paired by index, so aryGuid must hold at least as many
                    // entries as arySchemeName.
                    colorInfo.Guid = aryGuid[i];
                    infoList.Add(colorInfo);
                }
            }
            return infoList;
        }
        #endregion


    }
}
