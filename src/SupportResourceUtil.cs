/*
 * Loads the ribbon's localized string and icon resource libraries and serves strings, icons,
 * bitmaps and WPF image sources from them. The constructor must run first: it fills the two static
 * library fields that every getter checks, and each getter returns an empty string or null until
 * then. The icon library is chosen from the COLORTHEME value that GetConfigIntValue reads from the
 * current user profile's registry Config key. UpdateUIStyle repeats that choice when the theme
 * changes and then reloads the view and UCS lists.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;

using Microsoft.Win32;

using ZwSoft.ZwCAD.EditorInput;

using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;

namespace GarreBex
{
    public class SupportResourceUtil
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        //dll resource
        protected static IResource mResRibbonCtrlResDll = null;
        protected static IResource mResRibbonIconDll = null;

        public SupportResourceUtil(string sLang)
        {
            //ID_ZwRibbonResDLLFolder
            ZwWpfHelp.m_ResCenter.SetResourceFilesDirectory(sLang);

            // The resource directory must be set before either library is created, because the
            // libraries are loaded from that language folder.
            mResRibbonCtrlResDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("ZwRibbonControlRes.dll", true, "ZwRibbonControlRes");
            // A registry read failure yields 0, so an unreadable setting selects the dark icon set
            // here.
            int nRibbonColorTheme = GetConfigIntValue("COLORTHEME");//0:dark  1:bright

            if (nRibbonColorTheme == 0)
            {
                //dark icons
                mResRibbonIconDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("RibbonIconDark.dll", false, "");
            }
            else
            {
                //light icons
                mResRibbonIconDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("RibbonIconLight.dll", false, "");
            }
        }

        public static string GetString(string sResId)
        {
            if (null == mResRibbonCtrlResDll)
            {
                return "";
            }

            return mResRibbonCtrlResDll.getResourceString(sResId);
        }

        public static object GetIcon(string sID, System.Drawing.Size sSize)
        {
            if (null == mResRibbonIconDll)
            {
                return null;
            }

            if (sID == null)
                return null;

            return mResRibbonIconDll.getResourceIcon(sID, sSize);
        }

        public static object GetBitmap(string sID, System.Drawing.Size sSize)
        {
            if (null == mResRibbonIconDll)
            {
                return null;
            }

            if (sID == null)
                return null;

            // Icons are looked up in the themed library first; if it has no bitmap for the ID, the
            // control resource library is tried as a fallback.
            object oObj = mResRibbonIconDll.getResourceBitmap(sID, sSize);
            if (null == oObj && null != mResRibbonCtrlResDll)
            {
                oObj = mResRibbonCtrlResDll.getResourceBitmap(sID, sSize);
            }

            return oObj;
        }

        public static System.Windows.Media.ImageSource GetPngImgSource(string sID)
        {
            // Always requests the 32x32 size, whatever the caller displays.
            System.Drawing.Bitmap bitmap = GetBitmap(sID, new System.Drawing.Size(32, 32)) as System.Drawing.Bitmap;
            if (null == bitmap)
                return null;

            IntPtr hbitmap = bitmap.GetHbitmap();
            if (hbitmap == IntPtr.Zero)
                return null;

            // WPF copies the pixels out of the GDI handle, so the handle is released immediately
            // afterwards with DeleteObject to avoid leaking a GDI object on each call.
            System.Windows.Media.Imaging.BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hbitmap);
            return source;
        }

        public static System.Windows.Media.ImageSource GetImageSource(string sID, EnumResourceType eResType, System.Drawing.Size sSize)
        {
            if (null == mResRibbonIconDll)
            {
                return null;
            }

            object oObj = null;
            if (EnumResourceType.EREResourceIcon == eResType)
            {
                oObj = GetIcon(sID, sSize);
            }
            else if (EnumResourceType.EREResourceBitmap == eResType)
            {
                oObj = GetBitmap(sID, sSize);
            }

            if (null == oObj)
            {
                return null;
            }

            // A resource that is not already an ImageSource comes back as null through the as
            // cast, not as an exception.
            return oObj as System.Windows.Media.ImageSource;
        }

        public static System.Windows.Media.ImageSource GetImageSource(string sID, EnumResourceType eResType, int nSize)
        {
            if (null == mResRibbonIconDll)
            {
                return null;
            }

            // Zero or negative sizes are rejected before building a square Size, e.g. 16 becomes
            // 16x16.
            if (nSize <= 0)
            {
                return null;
            }

            System.Drawing.Size sSize = new System.Drawing.Size(nSize, nSize);
            return GetImageSource(sID, eResType, sSize);
        }

        public static int GetConfigIntValue(string sID)
        {
            try
            {
                String sKeyPath = ZwSoft.ZwCAD.ApplicationServices.Utilities.getRegistryRootKey() + "\\\\" + "Profiles";
                RegistryKey currentUser = Registry.CurrentUser;
                RegistryKey key = currentUser.OpenSubKey(sKeyPath);

                // Falls back to the "Default" profile when CPROFILE is empty.
                String sCmdProfile = "Default";

                var oCmdProfile = ZwDocNet.GetSysVar("CPROFILE");
                String sProfileName = Convert.ToString(oCmdProfile);
                if (!String.IsNullOrEmpty(sProfileName))
                {
                    sCmdProfile = sProfileName;
                }

                // Builds <root>\Profiles\<profile>\Config under HKEY_CURRENT_USER.
                String sConfigKeyPath = sKeyPath + "\\" + sCmdProfile + "\\" + "Config";
                RegistryKey keyConfig = currentUser.OpenSubKey(sConfigKeyPath);
                object oConfig = keyConfig.GetValue(sID);
                keyConfig.Close();
                key?.Close();

                int nResult = 0;
                if (null != oConfig)
                {
                    nResult = Convert.ToInt32(oConfig);
                }

                // A missing value yields 0, and so does any exception, including a missing Config
                // key, through the catch below.
                return nResult;
            }
            catch
            {
                return 0;
            }
        }

        public static void UpdateUIStyle()
        {
            int nRibbonColorTheme = GetConfigIntValue("COLORTHEME");//0:dark 1:bright
            // Unlike the constructor, only 0 and 1 switch libraries; any other value keeps the
            // currently loaded icon set.
            if (0 == nRibbonColorTheme)
            {
                //dark icons
                mResRibbonIconDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("RibbonIconDark.dll", false, "");
            }
            else if (1 == nRibbonColorTheme)
            {
                //light icons
                mResRibbonIconDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("RibbonIconLight.dll", false, "");
            }

            ZwViewNet.LoadViewList();
            ZwUCSNet.LoadVcList();
        }
    }
}
