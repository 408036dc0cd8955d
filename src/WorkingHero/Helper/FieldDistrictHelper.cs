/*
 * Holds a district's name label and button for the field map, with no behaviour beyond Helper.
 */
using UnityEngine;
using WorkingHero.Helper;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
	public class FieldDistrictHelper : Helper
	{
		public UILabel lblDistrictName;
		public UIButton button;
	}
}
