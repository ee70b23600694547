// Stand-in for the StandaloneFileBrowser plug-in's ExtensionFilter, which no registry serves:
// src/Assets/StandaloneFileBrowser names the type and reads none of its members.
namespace SFB
{
    /// <summary>
    /// Empty, unlike the plug-in's struct, which holds a name and extensions.
    /// </summary>
    public struct ExtensionFilter { }
}
