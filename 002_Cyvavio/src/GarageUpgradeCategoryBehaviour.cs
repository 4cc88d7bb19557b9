/*
 * Shows one upgrade category taken from the static Category, tinting its labels, background and
 * progression bar with the category's color. After transition-in the graph is given the category.
 * On each graph refresh the chiclet's counts, the effects table and the bar width are recomputed.
 * A handler on the category's vehicle shows a connection-lost alert whose dismissal pops the
 * scene; it is removed, and the graph's category cleared, on transition out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvavio;
using Cyvavio.Models;
using Cyvavio.UI;

public class GarageUpgradeCategoryBehaviour : BaseBehaviour
{
    /// <summary>
    /// Static and used without a null check, so it must be set before this scene transitions in.
    /// </summary>
    public static UpgradeCategory Category;
    public ConnectionLostAlert ConnectionLostAlert;
    public UILabel UpgradeCategoryNameLabel;
    public UILabel BackButtonLabel;
    public UISprite CategoryBackground;
    public UISprite ProgressionLayer;
    public UpgradeCategoryGraph Graph;
    public UpgradesEffectLevelTable EffectsTable;
    public CategoryChiclet Chiclet;

    private Color _TintColor;
    private Action<Vehicle> _connectionLostAction;

    protected override void WillTransitionIn()
    {
        Camera.main.GetComponent<UICamera>().MultiTouchProcessing = UICamera.MultiTouchProcessingMode.ProcessFirst;

        BackButtonLabel.text = Localization.Get("garageSkillTree.topBarLeftButton.back").ToUpper();

        _TintColor = Cyvavio.SystemColors.ColorForCategory(Category);
        UpgradeCategoryNameLabel.color = _TintColor;
        UpgradeCategoryNameLabel.text = string.Format("{0} SYSTEM", Category.LocalizedName.ToUpper());
        Chiclet.Category = Category;
        // With 3 active upgrades and a capacity of 8 this reads "3/8 UPGRADES"; HandleGraphUpdate
        // rewrites it after each refresh.
        Chiclet.Label.text = string.Format("{0}/{1} UPGRADES", Category.ActiveCount, Category.Capacity);
        CategoryBackground.SetAtlasSprite(CategoryBackground.atlas.GetSprite(string.Format("UI_system_{0}", Category.Name.ToLower())));
        CategoryBackground.color = _TintColor;
        ProgressionLayer.color = _TintColor;
        ProgressionLayer.alpha = 0.2f;

        ConnectionLostAlert.DismissButtonTapped += (alert) =>
        {
            ConnectionLostAlert.Dismiss(() =>
            {
                PopScene(null, null);
            });
        };
        // Shows the alert only when the vehicle is not Connected, passing the work through
        // DispatchMain.
        _connectionLostAction = (Vehicle vehicle) => {
            if (vehicle.ConnectionState != Cyvavio.ConnectionState.Connected)
            {
                DispatchMain(() => {
                    ConnectionLostAlert.Show(vehicle.Name);
                });
            }
        };
        Category.Vehicle.ConnectionStateEvent += _connectionLostAction;
    }

    protected override void DidTransitionIn()
    {
        // Wired in DidTransitionIn, after layout. Setting Category last triggers
        // the graph to fill in and refresh.
        Graph.RefreshEvent += HandleGraphUpdate;
        Graph.ParentBehaviour = this;
        Graph.Category = Category;
    }

    protected override void WillTransitionOut()
    {
        // Clears the graph's category, then unsubscribes the connection handler from the vehicle.
        Graph.Category = null;
        Category.Vehicle.ConnectionStateEvent -= _connectionLostAction;
    }

    /// <summary>
    /// Keeps, for each effect name, the owned or default upgrade with the highest Column. With
    /// purchased upgrades for one effect in columns 1 and 3, column 3 wins; on equal columns the
    /// first one met stays. Upgrades in other states are ignored.
    /// </summary>
    private void UpdateEffectLevels()
    {
        Dictionary<string, Upgrade> upgradeByEffect = new Dictionary<string, Upgrade>();
        foreach (Upgrade upgrade in Category.Upgrades)
        {
            if ((upgrade.State == UpgradeChoiceState.UCS_PURCHASED_SELLABLE
                || upgrade.State == UpgradeChoiceState.UCS_PURCHASED_NOT_SELLABLE
                || upgrade.State == UpgradeChoiceState.UCS_DEFAULT_NOT_SELLABLE)
                && (!upgradeByEffect.ContainsKey(upgrade.EffectName) || upgradeByEffect[upgrade.EffectName].Column < upgrade.Column))
            {
                upgradeByEffect[upgrade.EffectName] = upgrade;
            }
        }

        EffectsTable.Upgrades = upgradeByEffect.Values.ToList();
    }

    private void HandleGraphUpdate()
    {
        Chiclet.Refresh();
        Chiclet.Label.text = string.Format("{0}/{1} UPGRADES", Category.ActiveCount, Category.Capacity);

        UpdateEffectLevels();
        // Sizes the bar to reach the active column. With the graph at x 100, the bar at x 20 and a
        // frame width of 80, centeredX starts at 100 - 20 - 40 = 40. With ActiveLevel 0, col is 1,
        // so 80 + 45 is added, giving 165.
        int col = Graph.ActiveLevel + 1;
        int centeredModX = (int)Graph.transform.localPosition.x;
        int centeredX = centeredModX - (int)ProgressionLayer.transform.localPosition.x - (Graph.ChoicePrefab.FrameSprite.width / 2);
        centeredX += col * Graph.ChoicePrefab.FrameSprite.width + (2*col - 1) * 45;
        ProgressionLayer.width = centeredX;
    }

    public void OnBackButtonPressed()
    {
        // Leaves the screen directly, without saving anything first.
        PopScene(null, null);
    }
}
