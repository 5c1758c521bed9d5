/*
 * xUnit facts that drive each ribbon combo class (layer, colour, linetype, lineweight, text style
 * and size, dimension, table and multileader style) against the drawing reached through the
 * inherited RibbonHost members. Each fact adds entities with Add, picks them with Select, calls
 * the combo's setter or getter, and then reads the outcome back from Db, a system variable or the
 * entity opened with Open. xUnit builds a new ControlTests instance for each fact. The named ids
 * the facts start from (Walls, Notes, Hidden, Dashed, Arch) and the hub come from the base class.
 */
using System;
using System.Linq;
using Xunit;
using ZwRibbonBase;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwColor = ZwSoft.ZwCAD.Colors.Color;
using ZwColorMethod = ZwSoft.ZwCAD.Colors.ColorMethod;

namespace GarreBex.Tests
{
    // The ribbon's combo boxes: a choice goes to the picked objects, else it becomes the drawing's
    // current value, and with a pick-first selection that the hub has not seen yet nothing changes.
    public class ControlTests : RibbonHost
    {
        /// <summary>
        /// Wraps an index colour in the LayerMetaInfo shape that ZwColorNet.SetColor takes;
        /// ColorMethod.None is passed as the colour test uses it, with indexes 1 and 5.
        /// </summary>
        static LayerMetaInfo Aci(short index)
        {
            return new LayerMetaInfo { zcColor = ZwColor.FromColorIndex(ZwColorMethod.None, index) };
        }

        [Fact]
        public void LayerChoiceBecomesCurrentWithoutSelection()
        {
            ZwLayerNet layers = new ZwLayerNet();
            // With nothing picked, the choice is read back three ways: the database's Clayer, the
            // CLAYER system variable by name, and the id the combo displays.
            Assert.True(layers.SetLayer(new LayerInfo { ObjectId = Walls }));
            Assert.Equal(Walls, Db.Clayer);
            Assert.Equal("Walls", ZwDocNet.GetSysVar("CLAYER"));
            Assert.Equal(Walls, layers.GetDisplayLayerId());

            // Three rejected choices: a null id, an ObjectId given the string "Walls", and Notes,
            // which later facts use as a text style id, so it names no layer and has no layer
            // name.
            Assert.False(layers.SetLayer(new LayerInfo { ObjectId = ObjectId.Null }));
            Assert.False(layers.SetLayer(new LayerInfo { ObjectId = "Walls" }));
            Assert.False(layers.SetLayer(new LayerInfo { ObjectId = Notes }));
            Assert.Null(layers.GetLayerNameByLayerId(Notes));
        }

        [Fact]
        public void LayerChoiceMovesTheSelectionAndKeepsTheCurrentLayer()
        {
            ZwLayerNet layers = new ZwLayerNet();
            ObjectId line = Add(new Line());
            ObjectId text = Add(new DBText { LayerId = Hidden });
            Select(line, text);
            // The line is expected on the drawing's LayerZero, as the later facts check, and the
            // text is on Hidden, so the picks disagree and the combo reports a null id rather than
            // either layer.
            Assert.Equal(ObjectId.Null, layers.GetLayerIdOfSelectedObjects());

            Assert.True(layers.SetLayer(new LayerInfo { ObjectId = Walls }));
            Assert.Equal(Walls, Open<Entity>(line).LayerId);
            Assert.Equal(Walls, Open<Entity>(text).LayerId);
            // Both picks move to Walls while Clayer stays at LayerZero, and the displayed id now
            // follows the selection.
            Assert.Equal(Db.LayerZero, Db.Clayer);
            Assert.Equal("Walls", layers.GetLayerNameByLayerId(layers.GetDisplayLayerId()));
        }

        [Fact]
        public void APickFirstSelectionTheHubHasNotSeenBlocksTheChoice()
        {
            ObjectId line = Add(new Line());
            // Detaching the hub from Doc before the pick leaves the hub unaware of it, so
            // IsObjectSelected reports false.
            Hub.unRegDocReactor(Doc);
            Select(line);
            Assert.False(ZwDocNet.IsObjectSelected());

            // SetLayer still returns true, yet neither the current layer nor the picked line
            // changes.
            Assert.True(new ZwLayerNet().SetLayer(new LayerInfo { ObjectId = Walls }));
            Assert.Equal(Db.LayerZero, Db.Clayer);
            Assert.Equal(Db.LayerZero, Open<Entity>(line).LayerId);
        }

        [Fact]
        public void ColorChoiceColorsTheSelectionElseSetsTheCurrentColor()
        {
            ZwColorNet colors = new ZwColorNet();
            colors.SetColor(Aci(1));
            Assert.Equal(1, Db.Cecolor.ColorIndex);
            // CECOLOR reads back as the string "1", the same text form as an index colour in
            // ZcCmColorToString.
            Assert.Equal("1", ZwDocNet.GetSysVar("CECOLOR"));

            ObjectId plain = Add(new Line());
            ObjectId green = Add(new Line { Color = ZwColor.FromColorIndex(ZwColorMethod.None, 3) });
            Select(plain, green);
            // One line keeps its default colour and the other is index 3, so the mixed selection
            // gives no colour (null).
            Assert.Null(colors.GetColorOfSelectedObjects());
            colors.SetColor(Aci(5));
            Assert.Equal(5, Open<Entity>(plain).Color.ColorIndex);
            Assert.Equal(5, colors.GetColorOfSelectedObjects().ColorIndex);
            // Colouring the picks leaves the current colour at index 1, set before anything was
            // picked.
            Assert.Equal(1, Db.Cecolor.ColorIndex);

            // zcColor here is given the string "red", and the choice is expected to change
            // nothing: the green line keeps index 5.
            colors.SetColor(new LayerMetaInfo { zcColor = "red" });
            Assert.Equal(5, Open<Entity>(green).Color.ColorIndex);
            Assert.Equal(7, ZwColorNet.GetColorOfLayer(Walls).ColorIndex);
            // Walls reads as index 7; a null layer id gives null instead of throwing.
            Assert.Null(ZwColorNet.GetColorOfLayer(ObjectId.Null));
        }

        [Fact]
        public void LinetypesListByLayerByBlockContinuousFirst()
        {
            ZwLineTypeNet linetypes = new ZwLineTypeNet();
            // ByLayer, ByBlock and Continuous lead, then the drawing's own linetypes, so index 3
            // is DASHED and index 2 is Continuous.
            Assert.Equal(new[] { "ByLayer", "ByBlock", "Continuous", "DASHED" }, linetypes.GetAllLineTypesFromDb().Select(l => l.LtypeName));
            LineTypeInfo current = linetypes.GetDisplayLineType();
            Assert.Equal(Db.ByLayerLinetype, current.ObjId);
            // The preview handle comes from the host's linetype bitmap call, so it must not be
            // zero.
            Assert.NotEqual(IntPtr.Zero, current.hBitmap);

            // Despite the method's name, with nothing picked the choice becomes the current
            // linetype (Celtype).
            linetypes.SetLineTypeOfSelectedObjects(linetypes.LineTypeList[3]);
            Assert.Equal(Dashed, Db.Celtype);
            Assert.Equal("DASHED", linetypes.GetDisplayLineType().LtypeName);

            ObjectId line = Add(new Line { LinetypeId = Dashed });
            Select(line);
            Assert.Equal(Dashed, linetypes.GetLineTypeIdOfSelectedObjects());
            linetypes.SetLineTypeOfSelectedObjects(linetypes.LineTypeList[2]);
            Assert.Equal(Db.ContinuousLinetype, Open<Entity>(line).LinetypeId);
            // With a line picked only the line changes; Celtype keeps the DASHED set earlier.
            Assert.Equal(Dashed, Db.Celtype);
            linetypes.ReleaseInfoList();
            Assert.Empty(linetypes.LineTypeList);
        }

        [Fact]
        public void LineweightsListByLayerByBlockDefaultFirstThenByWidth()
        {
            ZwLineWeightNet lineWeights = new ZwLineWeightNet();
            var all = lineWeights.GetAllLineWeights();
            // Codes -1, -2 and -3 stand for ByLayer, ByBlock and Default, and real widths follow
            // in ascending order, in hundredths of a millimetre: 0, 5, 9 and so on.
            Assert.Equal(new[] { -1, -2, -3, 0, 5, 9 }, all.Take(6).Select(i => i.LWValue));
            Assert.Equal(new[] { "ByLayer", "ByBlock", "Default", "0.00 mm" }, all.Take(4).Select(i => i.LWName));
            // Frees the preview bitmap of every entry returned.
            all.ForEach(lineWeights.ReleaseBitmap);

            Assert.True(lineWeights.IsValidLineWeight(211));
            // 211 is in the list of widths and 26 is not.
            Assert.False(lineWeights.IsValidLineWeight(26));
            LineWeightInfo info = new LineWeightInfo { LWValue = 26, LWName = "old" };
            // The name of a width outside the list is left as given, "old"; for 30 it becomes 30 /
            // 100 with two decimals, "0.30 mm".
            lineWeights.UpdateLWName(info);
            Assert.Equal("old", info.LWName);
            info.LWValue = 30;
            lineWeights.UpdateLWName(info);
            Assert.Equal("0.30 mm", info.LWName);
        }

        [Fact]
        public void LineweightChoiceGoesToTheSelectionElseBecomesCurrent()
        {
            ZwLineWeightNet lineWeights = new ZwLineWeightNet();
            lineWeights.SetLineWeight(new LineWeightInfo { LWValue = 50 });
            Assert.Equal(LineWeight.LineWeight050, Db.Celweight);
            Assert.Equal(50, lineWeights.GetDisplayLineWeight());
            // 26 is not a valid width, so Celweight keeps LineWeight050.
            lineWeights.SetLineWeight(new LineWeightInfo { LWValue = 26 });
            Assert.Equal(LineWeight.LineWeight050, Db.Celweight);

            ObjectId thin = Add(new Line { LineWeight = LineWeight.LineWeight013 });
            ObjectId plain = Add(new Line());
            Select(thin, plain);
            // One pick is LineWeight013 and the other keeps its default, so the display shows -4
            // for mixed widths.
            Assert.Equal(-4, lineWeights.GetDisplayLineWeight());
            lineWeights.SetLineWeight(new LineWeightInfo { LWValue = 35 });
            Assert.Equal(35, lineWeights.GetDisplayLineWeight());
            Assert.Equal(LineWeight.LineWeight035, Open<Entity>(plain).LineWeight);
            // Only the picks take 35; the current lineweight stays at 50.
            Assert.Equal(LineWeight.LineWeight050, Db.Celweight);
        }

        [Fact]
        public void TextStylesListSkipsExternalAndShapeStylesAndTheChoiceSetsTheTextSize()
        {
            SetVariable("TEXTSIZE", 2.5);
            TextStyleTable styles = (TextStyleTable)Db.TextStyleTableId.Open(OpenMode.ForWrite);
            // A name with "|" and a shape-file style are the two the list must leave out, while
            // the plain "Titles" is kept.
            styles.Add(new TextStyleTableRecord { Name = "base|Plan" });
            styles.Add(new TextStyleTableRecord { Name = "Symbols", IsShapeFile = true });
            styles.Add(new TextStyleTableRecord { Name = "Titles" });
            ZwTextStyleNet textStyles = new ZwTextStyleNet();
            Assert.Equal(new[] { "Standard", "Notes", "Titles" }, textStyles.GetAllTextStylesFromDb().Select(s => s.sName));
            Assert.All(textStyles.TextStyleList, s => Assert.NotEqual(IntPtr.Zero, s.bmpHandle));
            Assert.Equal("Standard", textStyles.GetDisplayTextStyle().sName);

            textStyles.SetDefaultTextStyleId(Notes, 3.5);
            Assert.Equal(Notes, Db.Textstyle);
            // Choosing Notes makes it current and sets TEXTSIZE to the size passed, 3.5.
            Assert.Equal(3.5, ZwDocNet.GetSysVar("TEXTSIZE"));
            textStyles.SetDefaultTextStyleId(Notes, 9.0);
            // Choosing Notes again with 9.0 leaves TEXTSIZE at 3.5.
            Assert.Equal(3.5, ZwDocNet.GetSysVar("TEXTSIZE"));
            Assert.Equal("Notes", textStyles.GetDisplayTextStyle().sName);

            ObjectId standard = styles["Standard"];
            Select(Add(new Line()));
            // The display is refreshed first, so that it sets ObjectWithNoTextSelected for a
            // selection that holds only a line.
            textStyles.GetDisplayTextStyle();
            Assert.True(textStyles.ObjectWithNoTextSelected);
            Select(Add(new DBText { TextStyleId = standard }));
            Assert.Equal("Standard", textStyles.GetDisplayTextStyle().sName);
            Assert.False(textStyles.ObjectWithNoTextSelected);
            // With a text picked, choosing Standard leaves the current style at Notes.
            textStyles.SetDefaultTextStyleId(standard, 2.5);
            Assert.Equal(Notes, Db.Textstyle);
        }

        [Fact]
        public void TextSizeShowsUpToFourDecimals()
        {
            SetVariable("TEXTSIZE", 2.5);
            ZwFontSizeNet size = new ZwFontSizeNet();
            size.SetDisplayTextSize("3.14159");
            // 3.14159 is rounded to four decimals ("3.1416"), and a whole number shows without
            // trailing zeros ("2").
            Assert.Equal("3.1416", size.GetDisplayTextSize());
            size.SetDisplayTextSize("2");
            Assert.Equal("2", size.GetDisplayTextSize());
        }

        [Fact]
        public void TextSizeCacheKeepsStyleSizesPerDrawing()
        {
            ZwTextStyleSizeManager cache = new ZwTextStyleSizeManager();
            // Loads the sizes of the current drawing's styles: Notes at 3.5, and the current style
            // at 2.5, as TEXTSIZE was set in earlier facts.
            cache.updateFromCurrentDb();
            double size;
            Assert.True(cache.GetFontSize(Notes, out size));
            Assert.Equal(3.5, size);
            cache.GetFontSize(Db.Textstyle, out size);
            Assert.Equal(2.5, size);
            // UpdateFontSize replaces the size of a style already held, here from 3.5 to 4.0.
            cache.UpdateFontSize(Notes, 4.0);
            cache.GetFontSize(Notes, out size);
            Assert.Equal(4.0, size);

            Database other = new Database();
            // Entries are kept per drawing, so a second Database can hold its own current style
            // next to Db's.
            cache.Add(other, other.Textstyle, 1.0);
            Assert.True(cache.Delete(Notes));
            Assert.False(cache.Contains(Notes));
            // After Notes is deleted, updating its size does not add it back, so GetFontSize
            // fails.
            cache.UpdateFontSize(Notes, 9.0);
            Assert.False(cache.GetFontSize(Notes, out size));
            // Deleting by drawing drops every style of Db and keeps the entries of the other
            // drawing.
            Assert.True(cache.Delete(Db));
            Assert.False(cache.Contains(Db.Textstyle));
            Assert.True(cache.Contains(other.Textstyle));
        }

        [Fact]
        public void DimensionStyleGoesToPickedDimensionsElseBecomesCurrent()
        {
            ((DimStyleTable)Db.DimStyleTableId.Open(OpenMode.ForWrite)).Add(new DimStyleTableRecord { Name = "base|Dim" });
            ((DimStyleTable)Db.DimStyleTableId.Open(OpenMode.ForWrite)).Add(new DimStyleTableRecord { Name = "Site" });
            ZwDimStyleNet dimStyles = new ZwDimStyleNet();
            // The "|" style is left out of the list; Standard and Arch are already in the drawing,
            // and Site is listed after them.
            Assert.Equal(new[] { "Standard", "Arch", "Site" }, dimStyles.GetAllDimStylesFromDb().Select(s => s.sName));
            ObjectId standard = Db.Dimstyle;
            ObjectId dimension = Add(new Dimension { DimensionStyle = standard });
            ObjectId leader = Add(new Leader { DimensionStyle = standard });
            Select(dimension, leader, Add(new Line()));

            // The pick holds a dimension, a leader and a line; only the two dimension-style
            // objects take Arch (the leader shows it through DimstyleData), and Dimstyle stays at
            // Standard.
            dimStyles.SetDimStyle(Arch);
            Assert.Equal(Arch, Open<Dimension>(dimension).DimensionStyle);
            Assert.Equal("Arch", Open<Leader>(leader).DimstyleData.Name);
            Assert.Equal("Arch", dimStyles.GetDisplayDimStyle().sName);
            Assert.False(dimStyles.ObjectIsNotDimSelected);
            Assert.Equal(standard, Db.Dimstyle);
            Select(Add(new Line()));
            // Refreshing the display with only a line picked sets ObjectIsNotDimSelected.
            dimStyles.GetDisplayDimStyle();
            Assert.True(dimStyles.ObjectIsNotDimSelected);

            // An empty selection makes the next choice the current dimension style, checked by id
            // and by DimstyleData name.
            Select();
            dimStyles.SetDimStyle(Arch);
            Assert.Equal(Arch, Db.Dimstyle);
            Assert.Equal("Arch", Db.DimstyleData.Name);
            Assert.Equal("Arch", dimStyles.GetDisplayDimStyle().sName);
        }

        [Fact]
        public void TableStyleGoesToPickedTablesOnlyElseBecomesCurrent()
        {
            // SetAt returns the new style's id, which the facts below compare against.
            ObjectId schedule = ((DBDictionary)Db.TableStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Schedule", new TableStyle());
            zwTableStyleNet tableStyles = new zwTableStyleNet();
            Assert.Equal(new[] { "Standard", "Schedule" }, tableStyles.GetAllTableStyle().Values);
            Assert.Equal("Standard", tableStyles.GetCurTableStyleName());
            tableStyles.SetCurTableStyleId("Schedule");
            Assert.Equal(schedule, Db.Tablestyle);
            // With nothing picked the choice sets Tablestyle and the CTABLESTYLE system variable.
            Assert.Equal("Schedule", ZwDocNet.GetSysVar("CTABLESTYLE"));

            ObjectId table = Add(new Table { TableStyle = schedule });
            Select(table, Add(new Line()));
            // A line among the picks means not every pick is a table, so choosing Standard leaves
            // the table on Schedule.
            Assert.False(tableStyles.IsAllTableStyle());
            tableStyles.SetCurTableStyleId("Standard");
            Assert.Equal(schedule, Open<Table>(table).TableStyle);

            Select(table);
            // With only the table picked, it takes Standard and the current table style stays
            // Schedule.
            tableStyles.SetCurTableStyleId("Standard");
            Assert.Equal("Standard", tableStyles.GetCurTableStyleName(tableStyles.GetAllTableStyle()));
            Assert.Equal(schedule, Db.Tablestyle);
        }

        [Fact]
        public void MultileaderStyleGoesToPickedMultileadersOnlyElseBecomesCurrent()
        {
            ObjectId callout = ((DBDictionary)Db.MLeaderStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Callout", new MLeaderStyle());
            ZwMleaderStyleNet leaderStyles = new ZwMleaderStyleNet();
            Assert.Equal(new[] { "Standard", "Callout" }, leaderStyles.GetAllMleaderStyle().Values);
            leaderStyles.SetCurMLeaderStyleId("Callout");
            Assert.Equal(callout, Db.MLeaderstyle);
            Assert.Equal("Callout", leaderStyles.GetCurMLeaderStyleName());

            ObjectId onWalls = Add(new MLeader { MLeaderStyle = callout, LayerId = Walls });
            ObjectId plain = Add(new MLeader { MLeaderStyle = callout });
            Select(onWalls, plain, Add(new Line()));
            // The line among the picks blocks the choice, so the multileader keeps Callout.
            Assert.False(leaderStyles.IsAllMLeaderStyle());
            leaderStyles.SetCurMLeaderStyleId("Standard");
            Assert.Equal(callout, Open<MLeader>(plain).MLeaderStyle);

            Select(onWalls, plain);
            // With only the two multileaders picked, the choice reaches them: the one on Walls
            // leaves Callout, and the current style stays Callout.
            Assert.True(leaderStyles.IsAllMLeaderStyle());
            leaderStyles.SetCurMLeaderStyleId("Standard");
            Assert.Equal("Standard", leaderStyles.GetCurMLeaderStyleName(leaderStyles.GetAllMleaderStyle()));
            Assert.NotEqual(callout, Open<MLeader>(onWalls).MLeaderStyle);
            Assert.Equal(callout, Db.MLeaderstyle);
        }
    }
}
