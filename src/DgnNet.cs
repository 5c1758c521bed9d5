/*
 * Reads and writes underlay display properties (contrast, fade, on, monochrome) for the objects in
 * the current drawing's pick-first selection, handing each per-object read and write to Utils. The
 * contrast and fade getters look only at the first selected object. IsContrastEqual, IsFadeEqual
 * and the boolean getters scan the whole selection, so a caller can tell a mixed selection from a
 * uniform one. getIsOn and getIsMonochrome also record mixed state in MultipleOn and
 * MultipleMonochrome, so those properties reflect the selection only after the matching getter has
 * run. setDgnProperty writes one property to every selected object inside a document lock and a
 * single transaction.
 */
using System.Collections.Generic;
using System.Linq;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal;

namespace GarreBex
{
    public class ZwDgnNet
    {
        public bool NeedSetValue { set; get; }
        public bool MultipleOn { set; get; }
        public bool MultipleMonochrome { set; get; }
        /// <summary>
        /// Members are cast to int and passed straight to Utils.setDgnProperty, so their position
        /// (0 for DgnContrast through 7 for DwfFade) is the code the per-object setter receives;
        /// reordering or inserting members changes which property gets written.
        /// </summary>
        public enum UnderlayProperty
        {
            DgnContrast,
            DgnFade,
            UnderlayIsOn,
            UnderlayIsMonochrome,
            PdfContrast,
            PdfFade,
            DwfContrast,
            DwfFade
        };
        /// <summary>
        /// The defaults assume a uniform selection until getIsOn or getIsMonochrome find otherwise.
        /// </summary>
        public ZwDgnNet()
        {
            NeedSetValue = false;
            MultipleOn = true;
            MultipleMonochrome = true;
        }

        public int getContrast()
        {
            ObjectId objId = ObjectId.Null;
            if (Utils.IsSelectObjectsInPickFirst())
            {
                // Only the first selected object is read; with no pick-first selection,
                // ObjectId.Null is passed on to Utils.getContrast.
                objId = Utils.GetObjectsInPickFirst().ElementAt(0);
            }

            return Utils.getContrast(objId);
        }

        public int getFade()
        {
            ObjectId objId = ObjectId.Null;
            if (Utils.IsSelectObjectsInPickFirst())
            {
                // Same first-object rule as getContrast.
                objId = Utils.GetObjectsInPickFirst().ElementAt(0);
            }
            return Utils.getFade(objId);
        }


        /// <summary>
        /// Returns true when at least one selected object is on, and false with no selection.
        /// MultipleOn ends false whenever more than one object is selected and any of them is off,
        /// and it is not set back once cleared. A single off object leaves MultipleOn as it was.
        /// Example: on, off, on returns true with MultipleOn false.
        /// </summary>
        public bool getIsOn()
        {
            if (Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> objIds = Utils.GetObjectsInPickFirst();
                bool isTrueFound = false;
                bool isFirstFlag = true;
                for (int i = 0; i < objIds.Count; i++)
                {
                    if (Utils.getIsOn(objIds.ElementAt(i)))
                    {
                        if (isFirstFlag)
                        {
                            MultipleOn = true;
                        }
                        isTrueFound = true;
                    }
                    else if (Utils.getIsOn(objIds.ElementAt(i)) == false && objIds.Count > 1)
                    {
                        MultipleOn = false;
                        isFirstFlag = false;
                    }
                }
                return isTrueFound;
            }
            return false;
        }

        /// <summary>
        /// Same scan as getIsOn, applied to the monochrome flag and MultipleMonochrome.
        /// </summary>
        public bool getIsMonochrome()
        {
            if (Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> objIds = Utils.GetObjectsInPickFirst();
                bool isTrueFound = false;
                bool isFirstFlag = true;
                for (int i = 0; i < objIds.Count; i++)
                {
                    if (Utils.getIsMonochrome(objIds.ElementAt(i)))
                    {
                        if (isFirstFlag)
                        {
                            MultipleMonochrome = true;
                        }
                        isTrueFound = true;
                    }
                    else if (Utils.getIsMonochrome(objIds.ElementAt(i)) == false && objIds.Count > 1)
                    {
                        MultipleMonochrome = false;
                        isFirstFlag = false;
                    }
                }
                return isTrueFound;
            }
            return false;
        }

        public bool IsContrastEqual()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return false;
            }
            if(Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> objIds = Utils.GetObjectsInPickFirst();
                // Comparing neighbours is enough because equality carries along the chain:
                // contrasts 50, 50, 60 fail at the second pair. With no selection or one object,
                // the loop does not run and the result is true.
                for (int i = 0; i < objIds.Count - 1; i++)
                {
                    if (Utils.getContrast(objIds.ElementAt(i)) != Utils.getContrast(objIds.ElementAt(i + 1)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsFadeEqual()
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return false;
            }
            if (Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> objIds = Utils.GetObjectsInPickFirst();
                // Same neighbour comparison as IsContrastEqual, over fade values.
                for (int i = 0; i < objIds.Count-1; i++)
                {
                    if (Utils.getFade(objIds.ElementAt(i)) != Utils.getFade(objIds.ElementAt(i + 1)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        public void setDgnProperty(UnderlayProperty underlayProperty, int value)
        {
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return;
            }
            if (Utils.IsSelectObjectsInPickFirst())
            {
                Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = doc.TransactionManager;
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = tm.StartTransaction())
                    {
                        try
                        {

                            if (ZwDocNet.IsObjectSelected())
                            {
                                int nLockNum = 0;
                                int nLockLayerNum = 0;
                                // Both calls report their exclusion counts through the ref
                                // arguments, which ExcludeObjectMessageBox then receives. The
                                // selection is fetched again only after these calls, so any change
                                // they make to the pick-first set is seen by the loop.
                                ZwDocNet.RemoveLockedObjects(trans, ref nLockNum);
                                ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref nLockLayerNum);
                                ZwDocNet.ExcludeObjectMessageBox(nLockNum, nLockLayerNum);
                                List<ObjectId> objIds = Utils.GetObjectsInPickFirst();
                                for (int i = 0; i < objIds.Count; i++)
                                {
                                    // Null ids are skipped rather than written.
                                    if (objIds.ElementAt(i).IsNull == false)
                                    {
                                        Utils.setDgnProperty(objIds.ElementAt(i), (int)underlayProperty, value);
                                    }
                                }
                                if (UnderlayProperty.UnderlayIsOn == underlayProperty
                                    || UnderlayProperty.UnderlayIsMonochrome == underlayProperty
                                    )
                                {
                                    // The three numbered messages go out only for the on and
                                    // monochrome properties, and only when more than one object
                                    // was selected.
                                    if (objIds.Count > 1)
                                    {
                                        ZwWpfHelp.m_MsgCenter.SendMessage(null, null, (MsgType)2001059);
                                        ZwWpfHelp.m_MsgCenter.SendMessage(null, null, (MsgType)2001060);
                                        ZwWpfHelp.m_MsgCenter.SendMessage(null, null, (MsgType)2001061);
                                    }
                                }
                            }
                            // The commit happens even when IsObjectSelected was false; the display
                            // is synchronized only after a commit that did not throw.
                            trans.Commit();
                            Utils.SynchZcadDisplay();
                        }
                        catch
                        {
                            // Any exception above aborts the transaction and is not rethrown.
                            trans.Abort();
                        }
                    }
                }
            }
        }
    }
}
