/// <summary>
/// Constant names of Unity layers, so code can refer to layers without repeating string literals.
/// </summary>
public class LayerName
{
    public const string Default = "Default";
    public const string TransparentFx = "TransparentFX";
    public const string IgnoreRaycast = "Ignore Raycast";
    public const string Water = "Water";
    public const string UI = "UI";
    public const string Baking = "Baking";
    public const string Ground = "Ground";
    public const string Model = "Model";
    public const string Character = "Character";
}
