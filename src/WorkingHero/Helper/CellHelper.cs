/*
 * A board cell whose state setter restyles it on every assignment. Attack and Mana switch on the
 * sprite animation with their own name prefix at size 177. None shows a still sprite at 130, and
 * Self and Opponent show still markers at 130 with the collider off. Init gathers its components
 * from its own object, takes the first child as the marker and numbers the cell from its sibling
 * position.
 */
using UnityEngine;
using WorkingHero.Helper;

namespace WorkingHero.Helper
{
	public class CellHelper : Helper
	{

		public enum States
		{
			Attack,
			Mana,
			None,
			Self,
			Opponent
		}

		public UISprite sprite;
		public GameObject marker;
		public BoxCollider boxCollider;
		public UIButton button;
		public UIEventTrigger trigger;

		private States state_;
		public States state
		{
			set
			{
				state_ = value;
				UpdateCell ();
			}
			get
			{
				return state_;
			}
		}
		/// <summary>
		/// 1-based: the first sibling gets 1.
		/// </summary>
		public int cellIndex;
		private bool isMarked_;
		/// <summary>
		/// Showing or hiding the marker object follows every assignment.
		/// </summary>
		public bool isMarked
		{
			set
			{
				isMarked_ = value;
				marker.SetActive (value);
			}
			get
			{
				return isMarked_;
			}
		}
		/// <summary>
		/// Components and marker are fetched before the isMarked and state setters run, because
		/// both setters use them.
		/// </summary>
		public override void Init ()
		{
			sprite = this.gameObject.GetComponent<UISprite> ();
			marker = this.transform.GetChild (0).gameObject;
			boxCollider = this.gameObject.GetComponent<BoxCollider> ();
			cellIndex = this.transform.GetSiblingIndex () + 1;
			button = this.gameObject.GetComponent<UIButton> ();
			trigger = this.gameObject.GetComponent<UIEventTrigger> ();
			isMarked = false;
			state = CellHelper.States.None;
		}

		public void UpdateCell()
		{
			switch (state) {
			case CellHelper.States.Attack:
				// The animation picks sprites by namePrefix, so these two states set no spriteName
				// of their own.
				sprite.GetComponent<UISpriteAnimation> ().enabled = true;
				sprite.GetComponent<UISpriteAnimation> ().namePrefix = "atkMark";
				sprite.height = sprite.width = 177;
				boxCollider.enabled = true;
				break;
			case CellHelper.States.Mana:
				sprite.GetComponent<UISpriteAnimation> ().enabled = true;
				sprite.GetComponent<UISpriteAnimation> ().namePrefix = "manaMark";
				sprite.height = sprite.width = 177;
				boxCollider.enabled = true;
				break;
			case CellHelper.States.None:
				sprite.spriteName = "none";
				sprite.GetComponent<UISpriteAnimation> ().enabled = false;
				sprite.height = sprite.width = 130;
				boxCollider.enabled = true;
				break;
			case CellHelper.States.Self:
				sprite.GetComponent<UISpriteAnimation> ().enabled = false;
				sprite.spriteName = "player";
				sprite.height = sprite.width = 130;
				// With the collider off, own and opponent cells take no clicks, while empty,
				// attack and mana cells keep theirs.
				boxCollider.enabled = false;
				break;
			case CellHelper.States.Opponent:
				sprite.GetComponent<UISpriteAnimation> ().enabled = false;
				sprite.spriteName = "opponent";
				sprite.height = sprite.width = 130;
				boxCollider.enabled = false;
				break;
			// Reached only by a States value outside the named ones, and styled like None.
			default:
				sprite.GetComponent<UISpriteAnimation> ().enabled = false;
				sprite.spriteName = "none";
				sprite.height = sprite.width = 130;
				boxCollider.enabled = true;
				break;
			}
		}
	}
}
