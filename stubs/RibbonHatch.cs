// Stand-in for the host (the ribbon framework, ZwRibbonBase): the hatch tab's state of the picked
// hatches or of the hatch being created, and its pattern gallery. Written from GarreBex's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwRibbonBase
{
    // The properties of one hatch; intersection with another keeps the values both share and marks
    // the others as varying (their *Exist property turns false).
    public class HatchInfo
    {
        public enum HatchPatternFlags
        {
            eSolid,
            eGradient,
            ePattern,
            eUserDefined
        }

        public bool m_bIsSolidFill, m_bIsGradient, m_bGradientOneColorMode, m_bPatternDouble, m_bAssociative, m_bAnnotative, m_bGradientShift, m_bSeparate;
        public HatchPatternFlags m_PatternType, m_SeclectedUserDefined;
        public ObjectId m_layerId;
        public string m_strPatternName;
        public double m_dGradientAngle, m_dTintValue, m_dPatternAngle, m_dPatternScale, m_dPatternSpace;
        public Color m_dGradientColor1, m_dGradientColor2, m_patternColor, m_backgroundColor;
        public int m_iIslandDetection, m_iDrawOrder;

        readonly HashSet<string> varying = new HashSet<string>();

        static IEnumerable<FieldInfo> Fields
        {
            get { return typeof(HatchInfo).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.Name != "m_SeclectedUserDefined"); }
        }

        public void Init()
        {
            foreach (FieldInfo field in Fields)
            {
                field.SetValue(this, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            varying.Clear();
        }

        public void copyFrom(HatchInfo other)
        {
            foreach (FieldInfo field in Fields)
            {
                field.SetValue(this, field.GetValue(other));
            }
            m_SeclectedUserDefined = other.m_SeclectedUserDefined;
            varying.Clear();
            varying.UnionWith(other.varying);
        }

        public void intersection(HatchInfo other)
        {
            foreach (FieldInfo field in Fields.Where(f => !Equals(f.GetValue(this), f.GetValue(other))))
            {
                varying.Add(field.Name);
            }
            varying.UnionWith(other.varying);
        }

        bool Exists(string field) { return !varying.Contains(field); }

        public bool PatternTypeExist { get { return Exists("m_PatternType"); } }
        public bool IsGradientExist { get { return Exists("m_bIsGradient"); } }
        public bool LayerIdExist { get { return Exists("m_layerId"); } }
        public bool PatternColorExist { get { return Exists("m_patternColor"); } }
        public bool BackgroundColorExist { get { return Exists("m_backgroundColor"); } }
        public bool GradientColor1Exist { get { return Exists("m_dGradientColor1"); } }
        public bool GradientColor2Exist { get { return Exists("m_dGradientColor2"); } }
        public bool GradientOneColorModeExist { get { return Exists("m_bGradientOneColorMode"); } }
        public bool PatternDoubleExist { get { return Exists("m_bPatternDouble"); } }
        public bool SeparateExist { get { return Exists("m_bSeparate"); } }
        public bool AssociativeExist { get { return Exists("m_bAssociative"); } }
        public bool AnnotativeExist { get { return Exists("m_bAnnotative"); } }
        public bool GradientShiftExist { get { return Exists("m_bGradientShift"); } }
        public bool PatternNameExist { get { return Exists("m_strPatternName"); } }
        public bool PatternScaleExist { get { return Exists("m_dPatternScale"); } }
        public bool PatternSpaceExist { get { return Exists("m_dPatternSpace"); } }
        public bool PatternAngleExist { get { return Exists("m_dPatternAngle"); } }
        public bool GradientAngleExist { get { return Exists("m_dGradientAngle"); } }
        public bool TintValueExist { get { return Exists("m_dTintValue"); } }
        public bool DrawOrderExist { get { return Exists("m_iDrawOrder"); } }
        public bool IslandDetectionExist { get { return Exists("m_iIslandDetection"); } }
    }

    public class ZwHatchPatternGalleryInfo
    {
        public string Name;
        public HatchInfo.HatchPatternFlags Flag;
    }

    // The gallery's patterns; the gradient last chosen is the current one. Gradients are numbered from 1
    // as GFNAME numbers them.
    public class ZwHatchPatternGallery
    {
        static readonly string[] Gradients = { "GR_LINEAR", "GR_CYLIN", "GR_INVCYL", "GR_SPHER", "GR_INVSPH", "GR_HEMISP", "GR_INVHEM", "GR_CURVED", "GR_INVCUR" };
        static readonly string[] Patterns = { "ANSI31", "ANSI32", "ANSI37", "AR-CONC", "AR-SAND", "BRICK", "CROSS", "DOTS", "EARTH", "GRASS", "HEX", "NET" };
        int currentGradient = 1;

        public List<ZwHatchPatternGalleryInfo> GetDefaultPatternGallery()
        {
            return new[] { "SOLID" }.Concat(Gradients).Concat(Patterns).Concat(new[] { "USER" })
                .Select(name => new ZwHatchPatternGalleryInfo { Name = name, Flag = getHatchPatternFlagsByHatchName(name) }).ToList();
        }

        public HatchInfo.HatchPatternFlags getHatchPatternFlagsByHatchName(string name)
        {
            string upper = name.ToUpperInvariant();
            if (upper == "SOLID")
            {
                return HatchInfo.HatchPatternFlags.eSolid;
            }
            if (upper == "USER" || upper == "_USER")
            {
                return HatchInfo.HatchPatternFlags.eUserDefined;
            }
            return Gradients.Contains(upper) ? HatchInfo.HatchPatternFlags.eGradient : HatchInfo.HatchPatternFlags.ePattern;
        }

        public string getGradientNameByIndex(int index)
        {
            return index >= 1 && index <= Gradients.Length ? Gradients[index - 1] : null;
        }

        public int getCurrentGrandientIndexByName(string name)
        {
            int index = Array.IndexOf(Gradients, name.ToUpperInvariant()) + 1;
            if (index > 0)
            {
                currentGradient = index;
            }
            return currentGradient;
        }

        public int getCurrentGradientIndex() { return currentGradient; }
        public string getCurrentGradientName() { return Gradients[currentGradient - 1]; }
        public string getCurrentSolidName() { return "SOLID"; }
        public string getCurrentPatternName() { return Patterns[0]; }
        public string getCurrentUserDefinedName() { return "_USER"; }
    }
}
