/*
 * Loads screens and places components directly, without playing through to them, and checks each
 * one by its labels, fields and calls. The first test starts each listed scene and checks the
 * lines that follow the scene line and that its behaviour object exists. The second places
 * components one at a time, sets them up through dynamic calls or the Private reflection helper,
 * and reads their fields back. It then calls model, bridge and debug-dump members by name and
 * checks the pointers they return and the lines they log.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

public class UnreachedPartsTests {
  [Fact]
  public void EachScreenLoadsAndShowsItsLabels () {
    // Each row gives the scene name, the behaviour to find, and the lines expected right after the
    // scene line. An empty third entry checks only the scene line.
    foreach (string[] screen in new[] {
        new[] { "TipsScene", "TipsBehaviour", "" },
        new[] { "PlayModeScene", "PlayModeBehaviour", "" },
        new[] { "ArmoryBayCollectionScene", "ArmoryBayCollectionBehaviour", "" },
        new[] { "ArmoryScene", "ArmoryBehaviour", "button BackButton\nlabel PageTitle: THE ARMORY\nlabel TopLeftButtonLabel: GARAGE" },
        new[] { "OnBoardingVOScene", "OnBoardingVO", "label mMessage: ENGINEERED TO THINK. DESIGNED TO WIN.\nlabel mTM: TM" },
        new[] { "OnBoardingSoundScene", "OnBoardingSound", "label mMessage: DRIVE IS BEST WITH SOUND" },
        new[] { "GameScene", "GameSceneBehaviour", "" } }) {
      Game game = new Game ().Start (screen[0]);
      string shown = game.Screen ();
      Assert.Contains ("scene " + screen[0] + "\n" + screen[2], shown);
      Assert.NotNull (game.Find (screen[1]));
      if (screen[0] == "GameScene") {
        // GameScene also starts with the fourth-place rank sprite.
        Assert.Equal ("UI_rank_4thPlace", game.Find ("place").mPlace.spriteName);
      }
    }
  }

  /// <summary>
  /// Reads a non-public instance field by name. If no field has that name, it invokes the
  /// non-public instance method of that name with args. A name that is neither makes the call fail
  /// with an exception.
  /// </summary>
  private static object Private (object target, string member, params object[] args) {
    const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
    FieldInfo field = target.GetType ().GetField (member, flags);
    return field != null ? field.GetValue (target) : target.GetType ().GetMethod (member, flags).Invoke (target, args);
  }

  [Fact]
  public void EachComponentDoesWhatItsMethodsSay () {
    Game game = new Game ();

    dynamic wallet = game.Place ("Wallet");
    wallet.Setup (120u, "POINTS");
    Assert.Equal ("120", wallet.CashAmount.text);
    Assert.Equal ("POINTS", wallet.Label.text);
    // The label and sprite component types are kept so that those components can be fetched from
    // other objects below.
    Type label = ((object)wallet.Label).GetType ();

    dynamic checkbox = game.Place ("Checkbox");
    game.Run ("tap Checkbox");
    Assert.True (checkbox.toggled);
    Assert.Equal ("UI_checkbox-button-selected", checkbox.CheckboxSprite.spriteName);
    checkbox.Setup (false);
    Assert.Equal ("UI_checkbox-button-unselected", checkbox.CheckboxSprite.spriteName);
    Type sprite = ((object)checkbox.CheckboxSprite).GetType ();

    dynamic armory = game.Place ("Car_Armory");
    // The rows array is created with the element type of the component's gameObject, so that it
    // can be assigned to mRows.
    Array rows = Array.CreateInstance (((object)armory.gameObject).GetType (), 2);
    rows.SetValue (game.New ("UnityEngine.GameObject", "Top"), 0);
    rows.SetValue (game.New ("UnityEngine.GameObject", "Bottom"), 1);
    armory.mRows = (dynamic)rows;
    // The expected result is 3 chiclets in the top row and 2 in the bottom row. The third top
    // chiclet sits at x 56 with no sprite, while the second is full.
    armory.Setup ("GUNS", 3, 2, 2, 0);
    dynamic top = ((dynamic)rows.GetValue (0)).transform;
    Assert.Equal ("GUNS", armory.mTitle.text);
    Assert.Equal (3, top.childCount);
    Assert.Equal (2, ((dynamic)rows.GetValue (1)).transform.childCount);
    Assert.Equal (56f, top.GetChild (2).localPosition.x);
    Assert.Equal ("UI_chiclet_full", top.GetChild (1).GetComponent (sprite).spriteName);
    Assert.Equal ("", top.GetChild (2).GetComponent (sprite).spriteName);

    dynamic upgrade = game.Place ("upgrade_item");
    dynamic red = game.New ("UnityEngine.Color", 1f, 0f, 0f, 1f);
    upgrade.Setup (red);
    Assert.Equal ((object)red, (object)upgrade.mPlus.color);
    Assert.Equal ((object)red, (object)upgrade.mFrame.color);

    dynamic cell = game.Place ("vehicle_cell");
    cell.setName ("blue boson");
    // The outcome is an upper-cased name, the status prefixed with v and shown as hex, the
    // identifier cut to its last four hex digits, and the RSSI as given.
    cell.setStatus ((ushort)0x2a10, "ready");
    cell.setIdentifier (0x02c0f1a2b3c40002UL, "Boson");
    cell.setRSSI (-50);
    Assert.Equal ("BLUE BOSON|v2A10 ready|0002 Boson|-50",
      cell._nameLabel.text + "|" + cell._statusLabel.text + "|" + cell._identifierLabel.text + "|" + cell._rssiLabel.text);

    dynamic stat = game.Place ("PlayerStat");
    dynamic anchor = game.New ("UnityEngine.GameObject", "Anchor");
    stat.Setup ("12", "WINS");
    // The value label's right anchor must target the anchor object's transform.
    stat.SetRightAnchor (anchor, 10f);
    Assert.Equal ("12 WINS", stat.mValue.text + " " + stat.mName.text);
    Assert.Equal ((object)anchor.transform, (object)stat.mValue.rightAnchor.target);

    dynamic car = game.Place ("HomeScreenCar");
    // The move size flips the sprite, sets it to 152 wide at half alpha. The return size restores
    // no flip, 493 wide and full alpha.
    car.SetMoveSize ();
    Assert.Equal ("Horizontally 152 0.5", car.CarSprite.flip + " " + car.CarSprite.width + " " + car.CarSprite.alpha);
    car.SetReturnSize ();
    Assert.Equal ("Nothing 493 1", car.CarSprite.flip + " " + car.CarSprite.width + " " + car.CarSprite.alpha);

    dynamic style = game.Place ("UILabelStyle");
    style.mFontSize = (dynamic)Enum.Parse (((object)style.mFontSize).GetType (), "HEADING");
    style.mFontBorder = (dynamic)Enum.Parse (((object)style.mFontBorder).GetType (), "DARKSTRONG");
    dynamic depth = game.Place ("setRenderDepth");
    depth.thisDepth = 2500;
    dynamic scrambler = game.Place ("Cyvavio.UI.SpectrixScrambler");
    // The style, depth and scrambler take effect on later frames, so half a second passes before
    // they are read.
    game.Run ("wait 0.5");
    dynamic styled = style.GetComponent (label);
    Assert.Equal ("90 Outline 0.98", styled.fontSize + " " + styled.effectStyle + " " + styled.color.r);
    Assert.Equal (2500, depth.renderer.material.renderQueue);

    object texture = game.New ("UnityEngine.RenderTexture", 4, 4, 0);
    // OnRenderImage is non-public, so it is invoked by reflection with one 4x4 texture as both
    // source and destination. It creates the material and sets the distress values.
    Private (scrambler, "OnRenderImage", texture, texture);
    dynamic material = Private (scrambler, "_Material");
    Assert.Same ((object)scrambler.Shader, (object)material.shader);
    float x = (float)Private (scrambler, "_XDistress"), y = (float)Private (scrambler, "_YDistress");
    // The x distress falls in a range and y is one of four values. The material's _Distress vector
    // must carry both values.
    Assert.InRange (x, -0.05f, 0.02f);
    Assert.Contains (y, new[] { -0.4f, 0f, 0.001f, -0.001f });
    Assert.Equal ((object)game.New ("UnityEngine.Vector4", x, y, 0f, 0f), (object)material.GetVector ("_Distress"));

    // Before a name is set and a tutorial game is created, the profile and player pool pointers
    // are zero. Afterwards the profile reads back as the ANSI name, and the pools are non-zero.
    Assert.Equal (IntPtr.Zero, game.Call ("Model", "getCurrentUserProfile"));
    Assert.Equal (IntPtr.Zero, game.Call ("Model", "getPlayerPool"));
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    game.Call ("GameServiceDataSender", "SendCreateTutorialGame");
    Assert.Equal ("ANN", Marshal.PtrToStringAnsi ((IntPtr)game.Call ("Model", "getCurrentUserProfile")));
    Assert.NotEqual (IntPtr.Zero, game.Call ("Model", "getPlayerPool"));
    Assert.NotEqual (IntPtr.Zero, game.Call ("Model", "getVehiclePool"));

    // The debug dumps write to Output, and the checks look for a vehicle type, a category and an
    // upgrade edge there.
    game.Call ("Cyvavio.Bridge.MetaGameServicesTest", "DebugDumpVehicleTypes");
    game.Call ("Cyvavio.Bridge.MetaGameServicesTest", "DebugDumpUpgradeCategories", (byte)1);
    Assert.Contains ("[2]: Boson (image: vehicle_boson)", game.Output);
    Assert.Contains ("Category [1] name: Combat slots: 3", game.Output);
    Assert.Contains ("[11] 12,13", game.Output);
    // A category with no upgrade edges dumps an empty tree.
    game.Call ("Cyvavio.Bridge.MetaGameServicesTest", "DebugDumpUpgradeTree", (byte)1, (ushort)9);
    Assert.Contains ("MetaGameServicesTest:  tree 0", game.Output);
  }
}
