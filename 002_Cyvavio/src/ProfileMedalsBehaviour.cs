/*
 * Builds the profile medals screen from the local profile before the transition. SortList first
 * orders the medal types by SortOrder. Each enabled type then gets a prefab instance in the grid,
 * set up with the profile's earned count for that medal id. Each instance's button passes its own
 * GameObject to OnMedalPressed, which reads the medal and count back from its ProfileMedal
 * component and shows the popup. The back button is wired only once the transition has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvavio;
using Cyvavio.Bridge;

public class ProfileMedalsBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables
    
    public UILabel BackButtonLabel;
    public UILabel TopBannerLabel;
    public UIButton BackButton;
    
    public UIGrid MedalsGrid;
    public GameObject MedalPrefab;

    public MedalPopup Popup;
    
    public UILabel StatsLabel;

    // end inspector-assigned variables

    List< MedalType > SortedMedalList;

    protected override void WillTransitionIn()
    {
        BackButtonLabel.text = "PROFILE";
        TopBannerLabel.text = "MEDALS";

        SortList();

        ProfileData profile = ProfileServiceDataReceiver.GetLocalProfile();
        Dictionary<ushort, ushort> medals = profile.MedalsDictionary;

        foreach( MedalType medalType in SortedMedalList )
        {
            // Skip disabled medals
            if (!medalType.IsEnabled)
            {
                continue;
            }

            GameObject item = NGUITools.AddChild( MedalsGrid.gameObject, MedalPrefab );
            MedalsGrid.Reposition();

            ProfileMedal profileMedal = item.GetComponent< ProfileMedal >();

            int count = 0;
            // The profile dictionary is keyed by ushort, so the medal id is cast down before the
            // lookup; a medal the player never earned keeps the count of 0.
            if ( medals.ContainsKey((ushort)medalType.MedalId) )
            {
                count = medals[(ushort)medalType.MedalId];
            }

            profileMedal.Setup( medalType, count );

            UIButton button = item.GetComponent< UIButton >();
            var eventDelegate = new EventDelegate(this, "OnMedalPressed");
            // Binds the instance itself as the handler's "value" argument, so the one shared
            // OnMedalPressed knows which medal was pressed.
            eventDelegate.parameters[0] = new EventDelegate.Parameter( item, "value" );
            button.onClick.Add( eventDelegate );
        }

        StatsLabel.text = string.Format("Distance Driven: {0}m | Vehicles Raced: {1} | Games Completed: {2}"
                                , profile.TotalDistanceTravelled / 1000, profile.VehiclesRaced, profile.GamesCompleted );
    }

    protected override void DidTransitionIn()
    {
        BackButton.onClick.Add( new EventDelegate( this, "PopScene" ) );
    }

    private void OnMedalPressed( GameObject medalGameObject )
    {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        ProfileMedal profileMedal = medalGameObject.GetComponent< ProfileMedal >();
        Popup.Setup( profileMedal.Medal, profileMedal.Count );
        Popup.gameObject.SetActive( true );
    }

    private void SortList()
    {
        Dictionary< uint, MedalType > medalDictionaryList = MedalType.GetMedalTypes();
        SortedMedalList = new List< MedalType >(medalDictionaryList.Values);
        // OrderBy is a stable sort, so medal types with equal SortOrder keep the order in which
        // the dictionary enumerated them.
        SortedMedalList = SortedMedalList.OrderBy(medal => medal.SortOrder).ToList();
    }
}
