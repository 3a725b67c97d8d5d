/// <summary>
/// One entry of a RecyclingListController: the id the caller looks up and the text shown.
/// </summary>
public class RecyclingModel
{
    public string Id { get; set; }
    public string Label { get; set; }
}
