// Replaces the toolkit's NumericValidationBehavior (the toolkit is not served here) with the
// members FOGPage.xaml sets: on each change of the entry's text it applies ValidStyle or InvalidStyle.
using System.Globalization;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Behaviors;

[Flags]
public enum ValidationFlags
{
    ValidateOnValueChanged = 1,
}

public class NumericValidationBehavior : Behavior<Entry>
{
    public Style InvalidStyle { get; set; }

    public Style ValidStyle { get; set; }

    /// <summary>
    /// Starts with no flags, so nothing is validated until the page sets ValidateOnValueChanged;
    /// the toolkit's own default flags validate on unfocusing, and its enum has more members.
    /// </summary>
    public ValidationFlags Flags { get; set; }

    public double MinimumValue { get; set; } = double.NegativeInfinity;

    public double MaximumValue { get; set; } = double.PositiveInfinity;

    public int MaximumDecimalPlaces { get; set; } = int.MaxValue;

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        entry.TextChanged += OnTextChanged;
    }

    void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (Flags.HasFlag(ValidationFlags.ValidateOnValueChanged))
            ((Entry)sender).Style = IsValid(e.NewTextValue) ? ValidStyle : InvalidStyle;
    }

    bool IsValid(string text)
    {
        var culture = CultureInfo.CurrentCulture;
        if (!double.TryParse(text, NumberStyles.Number, culture, out var value))
            return false;
        var separator = text.IndexOf(culture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
        var decimals = separator < 0 ? 0 : text.Length - separator - culture.NumberFormat.NumberDecimalSeparator.Length;
        return value >= MinimumValue && value <= MaximumValue && decimals <= MaximumDecimalPlaces;
    }
}
