namespace StratumWin.Native;

/// <summary>The engine's layout commands for one montage tab, adapted for a view's context menu and toolbar.</summary>
public sealed class MontageLayoutCommands
{
    private readonly nint _h;
    private readonly string _montage;
    private readonly string _prefAspect;

    /// <summary>The tab the commands act on.</summary>
    public string Tab { get; }

    /// <summary>
    /// The handle, montage and preferred aspect are fixed for this object's lifetime; every command
    /// forwards them unchanged along with Tab.
    /// </summary>
    public MontageLayoutCommands(nint h, string montage, string tab, string prefAspect)
    {
        _h = h;
        _montage = montage;
        Tab = tab;
        _prefAspect = prefAspect;
    }

    /// <summary>The built-in shapes and the user's saved templates (getLayoutChoicesMTG).</summary>
    public (List<MontageLayoutChoice> Builtins, List<MontageLayoutChoice> Templates) Choices()
        => (MontageLayoutApi.BuiltIns(_prefAspect), MontageTemplateStore.Templates(_prefAspect));

    /// <summary>How many tiles a choice returns for this montage + tab (getLayoutReturnsMTG).</summary>
    public int Returns(MontageLayoutChoice c) => MontageLayoutApi.LayoutReturns(_h, _montage, Tab, c.Shape);

    /// <summary>Whether a choice changes the montage for this tab (canApplyTemplateMTG).</summary>
    public bool CanApply(MontageLayoutChoice c)
        => MontageLayoutApi.CanApplyLayout(_h, _montage, Tab, c.Shape, _prefAspect);

    /// <summary>Apply a choice to this tab's cameras (selectTemplateMTG).</summary>
    public bool Apply(MontageLayoutChoice c) => MontageLayoutApi.ApplyLayout(_h, _montage, Tab, c.Shape, _prefAspect);

    /// <summary>True when the tab holds any panes to rearrange (canEvenOutMTG).</summary>
    public bool CanEvenOut => MontageLayoutApi.CanEvenOut(_h, _montage, Tab, _prefAspect);

    /// <summary>Tile the tab's panes into an aspect-perfect grid (evenOutMTGCB).</summary>
    public bool EvenOut() => MontageLayoutApi.EvenOut(_h, _montage, Tab, _prefAspect);

    /// <summary>This tab's current shape descriptor, for saving as a template (saveTemplateMTGCB).</summary>
    public string? Shape => MontageLayoutApi.LayoutShape(_h, _montage, Tab);

    /// <summary>Save the tab's current shape under a name; false when taken (saveTemplateMTG).</summary>
    public bool SaveAsTemplate(string name)
    {
        // Shape is read once into a local so the null check and the stored value come from the
        // same engine call; reading the property twice could see a different shape.
        var shape = Shape;
        // A null shape means the tab has nothing to save, so the store is never called and the
        // result is false, the same answer as a name already taken.
        return shape != null && MontageTemplateStore.Add(name, shape);
    }
}
