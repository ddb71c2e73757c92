/*
 * Drives the commander and arena selection menus through GameTest's StartGame and Do steps, and
 * checks what they show, what they save and how purchases unlock items. Menu state is read through
 * F, which pulls fields off the live menu instances by reflection. OpenCommanders and OpenArenas
 * call StartGame and then walk from the main menu to the screen under test. StoreHost sets which
 * products are on sale with SetCatalogue, and ApprovePurchase marks one bought, after which the
 * menus and the available lists treat it as owned.
 */
using System.Linq;
using System.Reflection;
using Battleship;
using Battleship.Data;
using Battleship.UI;
using Battleship.UI.Elements;
using Battleship.UI.MenuSystem;
using MGS.Purchasing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChoiceTests : GameTest
{
    /// <summary>
    /// Climbs from the object's runtime type through its base types, because DeclaredOnly makes
    /// GetField look at one type only. This finds private fields declared on a base class, and when
    /// a name repeats, the most derived declaration wins. No match throws MissingFieldException,
    /// and a field of another type throws on the cast.
    /// </summary>
    static T F<T>(object o, string field)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new System.MissingFieldException(field);
    }

    /// <summary>
    /// These getters read afresh on every use, so an assertion made after a Do step sees the state
    /// that step left, not a value taken earlier.
    /// </summary>
    static CommanderSelectionMenu Commanders => CommanderSelectionMenu.Instance;
    static CommanderDetails Details => F<CommanderDetails>(Commanders, "m_CommanderDetails");
    static bool LockShown => F<GameObject>(Details, "m_LockIcon").activeSelf;
    static bool CanEquip => F<Button>(Commanders, "m_CommanderLockButton").interactable;
    static CommanderScrollItem Current => F<CommanderScrollView>(Commanders, "m_CommanderScrollView").CurrentScrollItem;
    static string Equipped => AppController.Instance.User.equipedCommanderId;
    static ArenaSelectionMenu Arenas => ArenaSelectionMenu.Instance;
    /// <summary>
    /// Reads m_MenuArgs from whatever menu is on top when called, so the tests use it only after
    /// OnArenaSelectedClicked has opened the lobby.
    /// </summary>
    static MenuArgs LobbyArgs => F<MenuArgs>(Top, "m_MenuArgs");

    /// <summary>
    /// With no products passed, the catalogue is left as StartGame set it. Otherwise it is replaced
    /// before the menus open, so the commander screen reflects the given products; passing USA and
    /// JPN locks both.
    /// </summary>
    static void OpenCommanders(params ProductMetadata[] catalogue)
    {
        StartGame();
        if (catalogue.Length > 0) StoreHost.SetCatalogue(catalogue);
        Do("key Escape");
        Do("MainMenu.OnCommanderSelectionClicked");
        Do("CommanderSelectionMenu.OnChangeButtonPressed");
    }

    /// <summary>
    /// mode is spliced into a handler name, so "Classic" calls GameModesMenu.OnClassicClicked. The
    /// final assertion fails the test at once if that path did not reach the arena screen.
    /// </summary>
    static void OpenArenas(string mode)
    {
        StartGame();
        Do("key Escape");
        Do("MainMenu.OnSoloPlayClicked");
        Do("GameModesMenu.On" + mode + "Clicked");
        Assert.IsType<ArenaSelectionMenu>(Top);
    }

    /// <summary>
    /// Lists item ids in the order GetComponentsInChildren walks the hierarchy: an object first,
    /// then its children in sibling order. Items on inactive objects are left out, since
    /// includeInactive is false.
    /// </summary>
    static string[] Order(Component view) => view.GetComponentsInChildren<IScrollItem>().Select(i => i.GetItemId()).ToArray();

    /// <summary>
    /// Counts the preview's Images whose colour equals Color.black exactly. In these tests the
    /// classic grid gives 0 and the commanders grid gives 14.
    /// </summary>
    static int Blocked(string gridItem) => F<GridPreview>(F<GridSelectionItem>(Arenas, gridItem), "m_GridPreview")
        .GetComponentsInChildren<Image>().Count(i => i.color == Color.black);

    [Fact]
    public void EquippedCommanderIsSavedAndShownOnMainMenu()
    {
        OpenCommanders();
        // With the default catalogue, the free ENG and USA come first and JPN, which is on sale,
        // comes last.
        Assert.Equal(new[] { "ENG", "USA", "JPN" }, Order(F<CommanderScrollView>(Commanders, "m_CommanderScrollView")));
        Do("CommanderSelectionMenu.m_CommanderScrollView USA");
        Assert.Equal("United States", F<TextMeshProUGUI>(Details, "m_NameLabel").text);
        Assert.Equal("USA_BASE", F<Image>(Details, "m_Picture").sprite.name);
        Assert.False(LockShown);
        Assert.True(CanEquip);

        // Pressing equip alone leaves ENG equipped; the choice is committed only once the menu is
        // hidden, as the next assertions show.
        Do("CommanderSelectionMenu.OnLockCommanderClicked");
        Assert.Equal("ENG", Equipped);
        Do("CommanderSelectionMenu.Hide");

        Assert.Equal("USA", Equipped);
        // The saved JSON under user_save spells the field equipedCommanderId, and this check
        // matches that exact spelling.
        Assert.Contains("\"equipedCommanderId\":\"USA\"", PlayerPrefs.GetString("user_save"));
        Assert.Equal("USA_BASE", F<Image>(Top, "m_Commander").sprite.name);
        // With DestroyWhenClosed off, the following open and close pairs check two things: the
        // view comes back on the equipped USA, and closing without a change keeps USA equipped.
        MenuManager.Instance.CommanderSelectionPrefab.DestroyWhenClosed = false;
        Do("MainMenu.OnCommanderSelectionClicked");
        Assert.Equal("USA", Current.Item);
        Do("CommanderSelectionMenu.Hide");
        Do("MainMenu.OnCommanderSelectionClicked");
        Do("CommanderSelectionMenu.Hide");
        Assert.Equal("USA", Equipped);
    }

    [Fact]
    public void CancelReturnsToEquippedCommanderWhichCannotBeEquippedAgain()
    {
        OpenCommanders();
        Do("CommanderSelectionMenu.m_CommanderScrollView USA");
        Do("CommanderSelectionMenu.OnCancelChangeButtonPressed");

        // Cancel returns the view to the equipped ENG although USA was in view, and the equip
        // button stays off because that commander is already equipped.
        Assert.Equal("ENG", Current.Item);
        Assert.Equal("England", F<TextMeshProUGUI>(Details, "m_NameLabel").text);
        Assert.False(CanEquip);
        Do("CommanderSelectionMenu.Hide");
        Assert.Equal("ENG", Equipped);
    }

    [Fact]
    public void UnsoldCommanderStaysLockedUntilTheStoreReportsThePurchase()
    {
        OpenCommanders();
        Do("CommanderSelectionMenu.m_CommanderScrollView JPN");
        Assert.True(LockShown);
        Assert.False(CanEquip);

        // Starting a purchase does not unlock the item; it stays locked and unequippable until the
        // store approves it.
        Do("CommanderSelectionMenu.OnPurchaseButtonPressed");
        Assert.True(Current.Locked);
        Assert.False(CanEquip);

        // The approval arrives while ENG is in view. After Program.Settle, the view has moved to
        // JPN and shows it unlocked and equippable.
        Do("CommanderSelectionMenu.m_CommanderScrollView ENG");
        Assert.True(StoreHost.ApprovePurchase("commander_jpn"));
        Program.Settle();
        Assert.Equal("JPN", Current.Item);
        Assert.False(Current.Locked);
        Assert.False(LockShown);
        Assert.True(CanEquip);
    }

    [Fact]
    public void BoughtCommanderMovesAmongUnlockedInDataOrder()
    {
        // Both USA and JPN are priced here, so only ENG starts unlocked.
        OpenCommanders(new ProductMetadata("commander_usa", "$1"), new ProductMetadata("commander_jpn", "$1"));
        var view = F<CommanderScrollView>(Commanders, "m_CommanderScrollView");
        Assert.All(view.GetComponentsInChildren<CommanderScrollItem>().Where(i => i.Item != "ENG"), i => Assert.True(i.Locked));

        StoreHost.ApprovePurchase("commander_jpn");

        // Once JPN is bought, unlocked commanders come before the still locked USA, with JPN
        // placed after ENG as in the data.
        Assert.Equal(new[] { "ENG", "JPN", "USA" }, Order(view));
    }

    [Fact]
    public void ClassicSoloArenaOpensLobbyWithClassicGrid()
    {
        OpenArenas("Classic");
        Do("ArenaSelectionMenu.m_ArenaScrollView BeringSea");

        Assert.Equal("Bering Sea", F<TextMeshProUGUI>(Arenas, "m_ArenaNameLabel").text);
        // Picking an arena also sets the game's background sprite to that arena's image.
        Assert.Equal("BeringSea", F<Image>(GameController.Instance, "m_Background").sprite.name);
        // In Classic mode the commanders grid is hidden, and the classic preview shows 100 cells,
        // none of them black.
        Assert.False(F<GridSelectionItem>(Arenas, "m_CommandersGridType").gameObject.activeSelf);
        Assert.Equal(100, F<GridPreview>(F<GridSelectionItem>(Arenas, "m_ClassicGridType"), "m_GridPreview").GetComponentsInChildren<Image>().Length);
        Assert.Equal(0, Blocked("m_ClassicGridType"));

        Do("ArenaSelectionMenu.OnArenaSelectedClicked");

        Assert.IsType<HeadToHeadMenu>(Top);
        Assert.Equal(EGameMode.Classic, LobbyArgs.SelectedGameMode);
        // In Classic mode the lobby gets the arena id with Classic appended, so BeringSea becomes
        // BeringSeaClassic.
        Assert.Equal("BeringSeaClassic", LobbyArgs.SelectedArenaId);
        Assert.Equal("USA", F<string>(Top, "m_CurrentOpponentCommanderId"));
    }

    [Theory]
    [InlineData(false, "StraitofGibraltar")]
    [InlineData(true, "StraitofGibraltarClassic")]
    public void CommandersModeGridChoiceNamesTheArena(bool classic, string arena)
    {
        OpenArenas("Commanders");
        // Commanders mode starts on the commanders grid, so the false case keeps the plain id
        // StraitofGibraltar. Pressing the classic grid's button makes it StraitofGibraltarClassic,
        // while the mode stays Commanders in both cases.
        Assert.Equal(14, Blocked("m_CommandersGridType"));
        Assert.Equal(0, Blocked("m_ClassicGridType"));
        if (classic) Do("ArenaSelectionMenu.m_ClassicGridType m_Button");

        Do("ArenaSelectionMenu.OnArenaSelectedClicked");

        Assert.Equal(EGameMode.Commanders, LobbyArgs.SelectedGameMode);
        Assert.Equal(arena, LobbyArgs.SelectedArenaId);
    }

    [Fact]
    public void SoldArenaShowsPriceAndIsSelectableOnlyOnceBought()
    {
        OpenArenas("Commanders");
        Do("ArenaSelectionMenu.m_ArenaScrollView CoralSea");
        var purchase = F<Button>(Arenas, "m_PurchaseButton");
        // A sold arena shows the purchase button with the catalogue price on its label, and
        // selecting the arena stays disabled.
        Assert.True(purchase.gameObject.activeSelf);
        Assert.Equal("$0.99", purchase.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.False(F<Button>(Arenas, "m_SelectArenaButton").interactable);

        Do("ArenaSelectionMenu.OnPurchaseButtonClicked");
        // Starting the purchase alone keeps selection disabled.
        Assert.False(F<Button>(Arenas, "m_SelectArenaButton").interactable);

        StoreHost.ApprovePurchase("arena_coralsea");
        // This approval takes effect without a Program.Settle call: the purchase button is hidden
        // at once and the arena can be chosen.
        Assert.False(purchase.gameObject.activeSelf);
        Do("ArenaSelectionMenu.OnArenaSelectedClicked");
        Assert.Equal("CoralSea", LobbyArgs.SelectedArenaId);
    }

    [Fact]
    public void AvailableAreThoseNotForSaleOrOwned()
    {
        StartGame();
        // Before any purchase, JPN and CoralSea are left out because they are on sale; the rest
        // keep their data order.
        Assert.Equal(new[] { "ENG", "USA" }, Utils.GetAvailableCommanders());
        Assert.Equal(new[] { "StraitofGibraltar", "BeringSea" }, Utils.GetAvailableArenas());

        StoreHost.ApprovePurchase("commander_jpn");
        StoreHost.ApprovePurchase("arena_coralsea");

        // Once both are bought, the available lists equal the full lists from DataStore, order
        // included, since Assert.Equal compares the sequences element by element.
        Assert.Equal(DataStore.ListPossibleCommanders(), Utils.GetAvailableCommanders());
        Assert.Equal(DataStore.ListPossibleArenas(), Utils.GetAvailableArenas());
    }
}
