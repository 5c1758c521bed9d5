/*
 * Tests the document hub: activating a drawing, updates that system-variable changes and command
 * events trigger on idle, tracking the implied selection, switching and closing documents, and
 * dropping locked objects from the selection. Idle() clears Sent, raises one idle pass and returns
 * the message types, so each call shows only what that pass sent. Many tests call Idle() once at
 * the start to use up the one-time burst that follows activation, so that later asserts see only
 * the change under test. Each test works on the host's drawing with its Walls, locked Doors and
 * frozen Hidden layers.
 */
using System.Linq;
using Xunit;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;

namespace GarreBex.Tests
{
    public class ZwDocNetTests : RibbonHost
    {
        /// <summary>
        /// The messages the first idle pass after activation sends, in order, starting at
        /// ConstructionLine_OnActive.
        /// </summary>
        static readonly MsgType[] ActivateAll =
        {
            MsgType.ConstructionLine_OnActive, MsgType.LAYERSTATES_INITIALIZE, MsgType.TableStyleControl_TableStyle_Update,
            MsgType.MLeaderStyleControl_MLeaderStyle_Update, MsgType.LineWeightControl_Initialize, MsgType.Get_UCS_Infomation,
            MsgType.ViewControl_SetViewInfo, MsgType.GetViewportInformation, MsgType.CircSides, MsgType.Fillet_And_Chamfer_Active,
            MsgType.CMN_TOOGLEBTN_SET_ID_1int, MsgType.HATCHEDIT_UpdateContent, MsgType.HATCHEDITOR_UpdateContent,
            MsgType.MTEXTEDIT_UpdateContent, MsgType.MULTILINETEXTEDITOR_UpdateContent, MsgType.CWpfWorkRegion_ResizeWindow,
            MsgType.Copy_MonitoringGrip, MsgType.CopyScale_MonitoringGrip
        };

        [Fact]
        public void ActivationReachesTheHubAndTheFirstIdleActivatesAllControlsOnce()
        {
            // Before any idle pass, opening and activating the drawing has sent only
            // LAYERSTATES_CLEAN.
            AssertTypes(new[] { MsgType.LAYERSTATES_CLEAN }, Sent.Select(m => m.Type));
            Assert.True(ZwDocNet.IsDocActivated());
            Assert.True(ZwDocNet.GetTileMode());
            Assert.Same(Doc, Hub.m_curDoc);

            // SkipWhile drops any messages the pass sends before the activation group, so only the
            // group's order is compared.
            AssertTypes(ActivateAll, Idle().SkipWhile(t => t != MsgType.ConstructionLine_OnActive));
            var second = Idle();
            // The second pass does not repeat activation, but it does send RibbonManager_HideView.
            Assert.DoesNotContain(MsgType.ConstructionLine_OnActive, second);
            Assert.Contains(MsgType.RibbonManager_HideView, second);
        }

        [Theory]
        [InlineData("CLAYER", "Walls", MsgType.LayersControl_Initialize_CurLayer)]
        [InlineData("CECOLOR", "1", MsgType.ColorControl_UpdateAll)]
        [InlineData("CELTYPE", "DASHED", MsgType.LineTypeControl_Update)]
        [InlineData("TEXTSTYLE", "Notes", MsgType.MTEXTEDIT_UpdateTextStyle)]
        [InlineData("DIMSTYLE", "Arch", MsgType.GetDimBlankContent)]
        [InlineData("TILEMODE", 0, MsgType.LAYERSTATES_INITIALIZE)]
        [InlineData("CVPORT", 3, MsgType.CreateNewLayerTip_UpdateTips)]
        [InlineData("TEXTSIZE", 5.0, MsgType.InputTextSizeControl_DefaulText_Update)]
        [InlineData("UCSNAME", "Site", MsgType.Get_UCS_Infomation_Grip)]
        [InlineData("CETRANSPARENCY", "50", MsgType.TRANSPARENCYCONTROLMANAGER_UPDATE)]
        [InlineData("FCMPSHOW1", 0, MsgType.FieldCompare_HideFileRow1)]
        public void SystemVariableChangeUpdatesItsControlOnTheNextIdleOnly(string name, object value, MsgType update)
        {
            // Uses up the activation burst, so any update found next comes from the variable
            // change.
            Idle();
            SetVariable(name, value);
            Assert.Equal(value.ToString(), ZwDocNet.GetSysVar(name).ToString());
            Assert.Contains(update, Idle());
            // A third pass no longer carries the update, which shows it is sent once and not on
            // every idle.
            Assert.DoesNotContain(update, Idle());
        }

        [Fact]
        public void HatchCreationUpdatesAtOnceAndIdleInACommandOnlyServesTheCreationTabs()
        {
            Idle();
            Sent.Clear();
            // Setting HatchCreation to 0 sends nothing at once, while setting it to 1 sends both
            // hatch updates right away, without waiting for idle.
            SetVariable("HatchCreation", 0);
            Assert.Empty(Sent);
            SetVariable("HatchCreation", 1);
            AssertTypes(new[] { MsgType.HATCHEDIT_UpdateContent, MsgType.HATCHEDITOR_UpdateContent }, Sent.Select(m => m.Type));

            Doc.StartCommand("HATCH");
            Assert.True(ZwDocNet.IsInCommand());
            // Inside the HATCH command, an HPNAME change sets its flag in the hatch variable map.
            SetVariable("HPNAME", "GRASS");
            Assert.True(ZwWpfHelp.G_ZwHatchSysvarsMap["HPNAME"]);
            // The test clears the flag by hand; the idle pass in the command still sends the hatch
            // updates and then OnActivatePropertyWin with WParam false.
            ZwWpfHelp.G_ZwHatchSysvarsMap["HPNAME"] = false;
            AssertTypes(new[] { MsgType.HATCHEDIT_UpdateContent, MsgType.HATCHEDITOR_UpdateContent, MsgType.OnActivatePropertyWin }, Idle());
            Assert.Equal(false, Sent.Last().WParam);

            Doc.EndCommand(false);
            Assert.False(ZwDocNet.IsInCommand());
            // After the command ends, the next pass sends only OnActivatePropertyWin, and
            // Camera_Update comes in the pass after that.
            AssertTypes(new[] { MsgType.OnActivatePropertyWin }, Idle());
            Assert.Contains(MsgType.Camera_Update, Idle());
        }

        [Theory]
        [InlineData("VIEWRES", false, MsgType.CircSides)]
        [InlineData("U", false, MsgType.Get_UCS_Infomation_Grip)]
        [InlineData("SHADEMODE", false, MsgType.LayerCtrl_Select_ViewportVisual)]
        [InlineData("3DORBIT", true, MsgType.LayerCtrl_Select_ViewportVisual)]
        [InlineData("SETVAR", false, MsgType.LineWeightControl_LWDisplayChanged)]
        public void CommandEventsUpdateTheirControls(string command, bool cancelled, MsgType update)
        {
            Idle();
            Doc.StartCommand(command);
            Doc.EndCommand(cancelled);
            Assert.Contains(update, Idle());
        }

        [Fact]
        public void WithNoDrawingTheHubDoesNothing()
        {
            Doc.CloseAndDiscard();
            Assert.Null(Hub.m_curDoc);
            Assert.False(ZwDocNet.IsDocActivated());
            Assert.False(ZwDocNet.GetTileMode());
            // With no drawing, setting a variable has no effect, reading TEXTSIZE gives 2.5, and
            // an idle pass sends nothing.
            ZwDocNet.SetSysVar("TEXTSIZE", null);
            Assert.Equal(2.5, ZwDocNet.GetSysVar("TEXTSIZE"));
            Assert.Empty(Idle());
        }

        [Fact]
        public void ImpliedSelectionIsTrackedAndReportedOnIdle()
        {
            Idle();
            ObjectId line = Add(new Line());
            Select(line);
            Assert.True(ZwDocNet.IsObjectSelected());
            Assert.Equal(new[] { line }, ZwDocNet.ImpliedSelection.GetObjectIds());
            var update = Idle();
            // A non-empty selection makes the next pass send the background mask and table edit
            // messages.
            Assert.Contains(MsgType.BACKGROUNDMASK_SERVICE, update);
            Assert.Contains(MsgType.TableEdit_Deal, update);

            Select();
            Assert.False(ZwDocNet.IsObjectSelected());
            // Clearing the selection leaves ImpliedSelection null, not an empty set.
            Assert.Null(ZwDocNet.ImpliedSelection);
        }

        [Fact]
        public void DocumentsActivateByFileNameAndClosingTheCurrentOneDropsItsTextSizes()
        {
            // Opening a second drawing makes it the hub's current document.
            Document second = Application.DocumentManager.Open("b.dwg", new Database());
            Assert.Same(second, Hub.m_curDoc);
            // The name matches the host drawing despite the surrounding spaces and the different
            // letter case, so the match ignores both.
            Assert.True(ZwDocNet.MakeDocumentActived(" c:\\DRAWINGS\\Plan.dwg "));
            Assert.Same(Doc, Application.DocumentManager.MdiActiveDocument);
            Assert.False(ZwDocNet.MakeDocumentActived("other.dwg"));

            // Both databases get text size entries; closing the second one, while it is the
            // current document, keeps its entry.
            ZwTextStyleNet.textSizeManger.updateFromDb(Db);
            ZwTextStyleNet.textSizeManger.updateFromDb(second.Database);
            second.CloseAndDiscard();
            Assert.True(ZwTextStyleNet.textSizeManger.Contains(second.Database));
            Assert.True(ZwDocNet.MakeDocumentActived(DrawingName));
            // Closing the current drawing removes its entry from the text size manager.
            Doc.CloseAndDiscard();
            Assert.False(ZwTextStyleNet.textSizeManger.Contains(Db));
        }

        [Fact]
        public void LockedObjectsLeaveTheSelectionAndAChangeAppliesToTheRest()
        {
            ObjectId onWalls = Add(new Line { LayerId = Walls });
            ObjectId onDoors = Add(new Line { LayerId = Doors });
            MInsertBlock locked = new MInsertBlock();
            // This insert carries xdata under "abc", and the first removal below counts it as
            // locked and takes it out.
            locked.SetXDataForApplication("abc", new ResultBuffer());
            ObjectId lockedInsert = Add(locked);
            ObjectId insert = Add(new MInsertBlock());
            Select(onWalls, onDoors, lockedInsert, insert);

            int lockedCount = 0, onLockedLayerCount = 0;
            // Both removals run in one transaction, and each one shrinks the implied selection and
            // counts what it removed.
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                ZwDocNet.RemoveLockedObjects(tr, ref lockedCount);
                Assert.Equal(new[] { onWalls, onDoors, insert }, ZwDocNet.ImpliedSelection.GetObjectIds());
                // Removes the line on the locked Doors layer; the one on Walls stays.
                ZwDocNet.RemoveObjectsOnLockedLayer(tr, ref onLockedLayerCount);
            }
            Assert.Equal(1, lockedCount);
            Assert.Equal(1, onLockedLayerCount);
            Assert.Equal(new[] { onWalls, insert }, ZwDocNet.ImpliedSelection.GetObjectIds());

            // The colour goes only to the objects still selected, so the removed two keep ByLayer.
            new ZwColorNet().SetColor(new LayerMetaInfo { zcColor = Color.FromColorIndex(ColorMethod.None, 1) });
            Assert.Equal(1, Open<Entity>(onWalls).Color.ColorIndex);
            Assert.Equal(1, Open<Entity>(insert).Color.ColorIndex);
            Assert.True(Open<Entity>(onDoors).Color.IsByLayer);
            Assert.True(Open<Entity>(lockedInsert).Color.IsByLayer);
        }
    }
}
