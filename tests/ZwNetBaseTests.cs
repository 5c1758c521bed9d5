/*
 * Tests ZwNetBase's command dispatch, its keeping of the pre-selection around XREF and REFEDIT,
 * colour system variables, file-compare drawing info and revision cloud colour, associative array
 * properties, resource lookup, and reading config values from the current profile. ExecuteCommand
 * is checked through the single message it sends to the document, whose LParam carries the menu id
 * looked up for the command. State held in statics, such as the colour variables and the array
 * being created, is put back by the test itself where SetVariable is not used.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwColor = ZwSoft.ZwCAD.Colors.Color;

namespace GarreBex.Tests
{
    public class ZwNetBaseTests : RibbonHost
    {
        /// <summary>
        /// Each row pairs a command string with the menu id expected in LParam; the lower-case
        /// recover row still matches, and plain LINE gets -1.
        /// </summary>
        [Theory]
        [InlineData("^C^C_NEW", 0xE100)]
        [InlineData("^C^C_OPEN", 0xE101)]
        [InlineData("^C^C_QUIT", 0xE141)]
        [InlineData("^C^C_SYSWINDOWS _CASCADE", 0xE132)]
        [InlineData("^C^C_SYSWINDOWS _HOR", 0xE133)]
        [InlineData("^C^C_SYSWINDOWS _VERT", 0xE134)]
        [InlineData("^c^c_recover", -4)]
        [InlineData("^C^C_FCMP", -5)]
        [InlineData("^C^C_-HATCHEDIT _P SOLID", 57656)]
        [InlineData("^C^C_LINE", -1)]
        public void CommandsGoToTheDocumentWithTheirMenuId(string command, int menuId)
        {
            Sent.Clear();
            ZwNetBase.ExecuteCommand(command);
            CWpfMessage message = Sent.Single();
            Assert.Equal(MsgType.ERibbonMsgActive_Document_SendStringToExecute, message.Type);
            Assert.Equal(command, message.WParam);
            Assert.Equal(menuId, message.LParam);
        }

        [Fact]
        public void AnEmptyCommandIsIgnored()
        {
            Sent.Clear();
            // Both an empty string and null send no message.
            ZwNetBase.ExecuteCommand("");
            ZwNetBase.ExecuteCommand(null);
            Assert.Empty(Sent);
        }

        [Fact]
        public void XrefCommandsKeepThePreSelectionForAfterTheCommand()
        {
            Idle();
            ObjectId line = Add(new Line());
            Select(line);
            // Running XREF stores the current drawing name and a copy of the selection before the
            // command starts.
            ZwNetBase.ExecuteCommand("^C^C_XREF");
            Assert.Equal(DrawingName, ZwNetBase.m_XrefFilename);
            Assert.Equal(new[] { line }, ZwNetBase.m_XrefSel.GetObjectIds());

            // The selection is cleared first; once XREF ends and an idle pass runs, the stored
            // selection becomes the implied selection again and the field goes back to null.
            Select();
            Doc.StartCommand("XREF");
            Doc.EndCommand(false);
            Idle();
            Assert.Null(ZwNetBase.m_XrefSel);
            Assert.Equal(new[] { line }, ZwDocNet.ImpliedSelection.GetObjectIds());

            // REFEDIT also leaves the field null once it ends, and its idle pass sends
            // RefEditLabel_OnActive.
            ZwNetBase.ExecuteCommand("^C^C_REFEDIT");
            Doc.StartCommand("REFEDIT");
            Doc.EndCommand(false);
            Assert.Contains(MsgType.RefEditLabel_OnActive, Idle());
            Assert.Null(ZwNetBase.m_XrefSel);
        }

        [Fact]
        public void ColorSystemVariablesReadAndWriteAsColors()
        {
            Assert.Equal(1, ZwNetBase.getZcCmColorFromSysVar("FCMPCOLOR1").ColorIndex);
            Assert.True(ZwNetBase.setSysVarFromZcCmColor("FCMPCOLOR1", ZwColor.FromRgb(10, 20, 30)));
            // An RGB colour is stored as the text "RGB:r,g,b" and read back with its components,
            // such as green 20.
            Assert.Equal("RGB:10,20,30", ZwDocNet.GetSysVar("FCMPCOLOR1"));
            Assert.Equal(20, ZwNetBase.getZcCmColorFromSysVar("FCMPCOLOR1").Green);
            // Sets the variable back to index 1 directly, because SetVariable's restore does not
            // cover this change.
            ZwNetBase.setSysVarFromZcCmColor("FCMPCOLOR1", ZwColor.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 1));

            // An empty name or a variable that is not a colour gives null, and a null colour is
            // refused with false.
            Assert.Null(ZwNetBase.getZcCmColorFromSysVar(""));
            Assert.Null(ZwNetBase.getZcCmColorFromSysVar("FCMPMODE"));
            Assert.False(ZwNetBase.setSysVarFromZcCmColor("FCMPCOLOR1", null));
        }

        [Fact]
        public void TheRevisionCloudColorShowsOnlyInCompareMode()
        {
            // Outside compare mode the getter gives null; with FCMPMODE set to 1, the set colour
            // is read back.
            Assert.Null(ZwNetBase.getCompareRevCloudZcCmColor());
            SetVariable("FCMPMODE", 1);
            ZwNetBase.setCompareRevCloudZcCmColor(ZwColor.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 5));
            Assert.Equal(5, ZwNetBase.getCompareRevCloudZcCmColor().ColorIndex);
            ZwNetBase.setCompareRevCloudZcCmColor(ZwColor.FromColorIndex(ZwSoft.ZwCAD.Colors.ColorMethod.None, 1));
        }

        [Fact]
        public void CompareDrawingInfoSplitsThePath()
        {
            string path = Path.Combine(Path.GetTempPath(), "first.dwg");
            SetVariable("FCMPFIRSTPATH", path);
            SetVariable("FCMPFIRSTSAVETIME", "2026-12-01 10:00");
            SetVariable("FCMPFIRSTEDITBY", "ana");
            // The path is split into file name and folder, followed by the save time and editor
            // values as they were set.
            Assert.Equal(new[] { "first.dwg", Path.GetDirectoryName(path), "2026-12-01 10:00", "ana" }, ZwNetBase.getFCmpDrawingInfo(true));
            // Called with false, the getter gives four empty strings.
            Assert.Equal(new[] { "", "", "", "" }, ZwNetBase.getFCmpDrawingInfo(false));
        }

        [Fact]
        public void ArrayPropertiesGoToThePickedArrayElseTheOneBeingCreated()
        {
            ObjectId array = Add(new BlockReference());
            ObjectId other = Add(new BlockReference());
            Assert.False(ZwNetBase.IsInAssocArrayCreating());
            // With nothing picked and no array being created, the setter has no target and returns
            // false.
            Assert.False(ZwNetBase.SetAssocArrayPropertity(3, 6));

            Select(array);
            Assert.True(ZwNetBase.SetAssocArrayPropertity(3, 6));
            Assert.Equal(6, ZwNetBase.GetAssocArrayPropertity(3));
            Select(array, other);
            // With two objects picked, there is no single array to read, so the getter gives null.
            Assert.Null(ZwNetBase.GetAssocArrayPropertity(3));

            Select();
            // With no selection, the array being created becomes the target; the finally block
            // resets it so later tests start clean.
            Utilities.AssocArrayCreatingObjectId = other;
            try
            {
                Assert.True(ZwNetBase.IsInAssocArrayCreating());
                Assert.True(ZwNetBase.SetAssocArrayPropertity(3, 4));
                Assert.Equal(4, ZwNetBase.GetAssocArrayPropertity(3));
            }
            finally
            {
                Utilities.AssocArrayCreatingObjectId = ObjectId.Null;
            }
        }

        [Fact]
        public void ResourcesGiveTheLanguagesStringsAndBlankArt()
        {
            // A known id gives its text, while an unknown id gives an empty string instead of
            // throwing.
            Assert.Equal("{0} object(s) in all.", SupportResourceUtil.GetString("ID_RB3826"));
            Assert.Equal("", SupportResourceUtil.GetString("ID_UNKNOWN"));
            // Icons and bitmaps are returned at the requested size, and a null name gives null.
            Bitmap icon = (Bitmap)SupportResourceUtil.GetIcon("ZWRC_VPONE", new Size(16, 16));
            Assert.Equal(new Size(16, 16), icon.Size);
            Assert.Null(SupportResourceUtil.GetIcon(null, new Size(16, 16)));
            Assert.Equal(new Size(32, 32), ((Bitmap)SupportResourceUtil.GetBitmap("ZWRC_VIETOP", new Size(32, 32))).Size);
        }

        [Fact]
        public void ConfigValuesComeFromTheCurrentProfile()
        {
            // A unique profile name makes sure no registry key exists yet, so the first read falls
            // back to 0.
            string profile = "GarreBexTest" + Guid.NewGuid().ToString("N");
            string keyPath = Utilities.getRegistryRootKey() + "\\\\" + "Profiles" + "\\" + profile + "\\" + "Config";
            SetVariable("CPROFILE", profile);
            Assert.Equal(0, SupportResourceUtil.GetConfigIntValue("COLORTHEME"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("COLORTHEME", 1);
            }
            try
            {
                // After 1 is written under the profile's Config key it is read back, a missing
                // value still gives 0, and the profile tree is deleted afterwards.
                Assert.Equal(1, SupportResourceUtil.GetConfigIntValue("COLORTHEME"));
                Assert.Equal(0, SupportResourceUtil.GetConfigIntValue("NOSUCHVALUE"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Utilities.getRegistryRootKey() + "\\\\" + "Profiles" + "\\" + profile);
            }
        }
    }
}
