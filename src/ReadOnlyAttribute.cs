using UnityEngine;

/// <summary>
/// Marks a field that is shown in the inspector but not meant to be edited there.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
