// Stands in for the TEXDraw plug-in (LaTeX rendering for uGUI): the TEXDraw graphic keeps its LaTeX source text; nothing is typeset.
using UnityEngine.UI;

public class TEXDraw : MaskableGraphic
{
    private string m_Text = "";
    public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
}

namespace TexDrawLib
{
    // The code only names this namespace in a using (TEXDrawCustom.cs); a namespace needs a type to exist.
    public static class TexDrawLibInfo { }
}
