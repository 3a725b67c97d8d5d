/// <summary>
/// Positions of the garage tabs in GarageTabs.tabs, used as the target index of OnTabClicked.
/// </summary>
public enum TabMenuIndex
{
    MENU_BUS,
    MENU_COLOR,
    MENU_STICKER,
    MENU_HOMEPAGE,
}
