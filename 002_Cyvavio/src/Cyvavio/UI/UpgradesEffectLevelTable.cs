using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio.UI {
	/// <summary>
	/// Shows two labels per upgrade, effect name and effect value. Every label uses the colour of
	/// the first upgrade's category.
	/// </summary>
	public class UpgradesEffectLevelTable : MonoBehaviour {
		private UITable _Table;
		public Font Font;
		public int FontSize = 30;
		public bool AllCaps;
		private List<Upgrade> _Upgrades;
		
		void Awake(){
			_Table = GetComponentInChildren<UITable>();
			
			//The table padding has the distance between the columns. we want to move the whole table half that so that the values line up in the middle
			var rightTablePosition = _Table.transform.localPosition;
			// Moving left by padding.x puts the centre between the columns, since each column has
			// padding on both sides.
			rightTablePosition.x -= _Table.padding.x;
			_Table.transform.localPosition = rightTablePosition;
		}
		
		public List<Upgrade> Upgrades {
			get { 
				return _Upgrades;
			}
			set {
				_Upgrades = value;

				//Clear existing children, if any
				foreach(Transform child in _Table.transform){
					Destroy(child.gameObject);
				}
				// An empty list only clears the table. Upgrades must not be null, because Count is
				// read.
				if(_Upgrades.Count >= 1){
					Color color = SystemColors.ColorForCategory(_Upgrades[0].Category);
					foreach(var upgrade in _Upgrades){

						//Left label
						var left = NGUITools.AddChild<UILabel>(_Table.gameObject);
						left.depth = 1;
						left.overflowMethod = UILabel.Overflow.ResizeFreely;
						left.trueTypeFont = Font;
						left.fontSize = FontSize;
						left.pivot = UIWidget.Pivot.Left;
						left.color = color;
						left.text = upgrade.EffectName;
						if(AllCaps){
							left.text = left.text.ToUpper();
						}
						
						//Right label
						var right = NGUITools.AddChild<UILabel>(_Table.gameObject);
						right.overflowMethod = UILabel.Overflow.ResizeFreely;
						right.depth = 1;
						right.trueTypeFont = Font;
						right.fontSize = FontSize;
						right.pivot = UIWidget.Pivot.Right;
						right.color = color;
						right.text = upgrade.EffectValue;
						if(AllCaps){
							right.text = right.text.ToUpper();
						}
					}
				}

				//Force the table to reposition
				_Table.repositionNow = true;
			}
		}
	}
}
