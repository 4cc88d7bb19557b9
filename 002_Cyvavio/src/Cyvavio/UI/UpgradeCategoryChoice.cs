/*
 * Shows one upgrade as a node in a category tree and lets it be tapped. Assigning Upgrade loads
 * the node's sprite and shows the node, and a null upgrade hides it. AddEdgeForChild draws a line
 * from this node to a child node, using where both nodes are at that moment. Refresh sets the plus
 * icon, the sprite's alpha and the colours of the frame and edges from the upgrade's state.
 * OnTapped passes the node to the Tapped callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Cyvavio.UI {
	public class UpgradeCategoryChoice : MonoBehaviour {

    #region Public Data Members - Components

		public UISprite UpgradeSprite;
		public UISprite FrameSprite;
		public UISprite PlusSprite;

		public Color CategoryColor;

		public Material EdgeMaterial;

		public Action<UpgradeCategoryChoice> Tapped;

    private Cyvavio.Models.Upgrade _Upgrade;

    #endregion

    #region Private Data Members

    private Dictionary<UpgradeCategoryChoice, LineRenderer> _Edges = new Dictionary<UpgradeCategoryChoice, LineRenderer>();

    #endregion

    #region  MonoBehaviour functions

    private void Awake() {
			// Nodes start hidden, and the Upgrade setter turns them on once it is given a non-null
			// upgrade.
			gameObject.SetActive(false);
		}

    #endregion

    #region Properties

    public Cyvavio.Models.Upgrade Upgrade
    {
      get
      {
        return _Upgrade;
      }
      set
      {
        if (_Upgrade != value)
        {
          _Upgrade = value;

          if (_Upgrade != null)
          {
            // get the filename without extension from the upgrade image, and append upgrade_
            string spriteName = "upgrade_" + Path.GetFileNameWithoutExtension(_Upgrade.DetailImage);

            UpgradeSprite.SetAtlasSprite(UpgradeSprite.atlas.GetSprite(spriteName));
          }

          // display only if we have an upgrade
          gameObject.SetActive(_Upgrade != null);
        }
      }
    }

    #endregion

    public bool ContainsEdgeForChild(UpgradeCategoryChoice child) {
			return _Edges.ContainsKey(child);
		}

		public void AddEdgeForChild(UpgradeCategoryChoice child) {
			// An object holds one renderer, so each edge gets its own child object at this origin.
			LineRenderer edge = NGUITools.AddChild<LineRenderer>(gameObject);

			edge.material = EdgeMaterial;
			edge.useWorldSpace = false;

			edge.SetWidth(0.01f, 0.01f);
			edge.SetVertexCount(2);
		
			// Both ends are in this node's local space: the start is at the right edge of this
			// frame, and the end is at the left edge of the child's frame. The child's position is
			// read only once, so the line does not move if either node moves later.
			Vector3 start = new Vector3(this.FrameSprite.width / 2.0f, 0.0f, 20.0f);
			Vector3 end = new Vector3(child.transform.localPosition.x - child.FrameSprite.width / 2.0f - this.transform.localPosition.x, child.transform.localPosition.y - this.transform.localPosition.y, 20.0f);
		
			edge.SetPosition(0, start);
			edge.SetPosition(1, end);
		
			_Edges[child] = edge;
		}

		public void Refresh() {
			if (_Upgrade != null) {
				float alpha = 0.01f;
				Color spriteColor = SystemColors.CategoryUpgradeUnavailable;
				Color edgeColor = SystemColors.CategoryUpgradeUnavailable;
				bool showPlus = false;
	
				// States below available are drawn dim with no plus icon. Available states show
				// the plus icon, and any higher state uses the category colour at full alpha.
				if (_Upgrade.State < UpgradeChoiceState.UCS_AVAILABLE) {
					alpha = 0.01f;
					spriteColor = SystemColors.CategoryUpgradeUnavailable;
					edgeColor = SystemColors.CategoryUpgradeUnavailable;
					showPlus = false;
				}
				else if (_Upgrade.State == UpgradeChoiceState.UCS_AVAILABLE) {
					alpha = 0.01f;
					spriteColor = SystemColors.CategoryUpgradeAvailable;
					edgeColor = SystemColors.CategoryUpgradeUnavailable;
					showPlus = true;
				}
				else {
					alpha = 1.0f;
					spriteColor = this.CategoryColor;
					edgeColor = this.CategoryColor;
					showPlus = false;
				}
	
				PlusSprite.enabled = showPlus;
				UpgradeSprite.alpha = alpha;
				FrameSprite.color = spriteColor;
				
				foreach (var edge in _Edges.Values) {
					edge.SetColors(edgeColor, edgeColor);
					edge.material.SetColor("_Color", edgeColor);
				}
			}
		}
	
		public void OnTapped() {
			// With no listener attached, a tap does nothing.
			if (Tapped != null) {
				Tapped(this);
			}
		}
	}
}
