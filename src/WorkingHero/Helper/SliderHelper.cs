/*
 * Shows the value at propertyKey divided by the value at propertyBaseKey on a progress bar. Init
 * binds both models to the player, the only option in either enum, and then refreshes. Refresh
 * sets the bar directly, or, when a TweenFill is assigned, animates the sprite's fill from its
 * current amount to the new ratio.
 */
using System;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Slider helper.
    /// </summary>
    public class SliderHelper : Helper
    {
        // Widget
        public UIProgressBar slider;
        public TweenFill tween;
        public UISprite sprite;

        // Needed information
        public enum PropertySource
        {
            Player
        }
        public PropertySource propertySource = PropertySource.Player;
        public enum PropertyBaseSource
        {
            Player
        }
        public PropertyBaseSource propertyBaseSource = PropertyBaseSource.Player;
        public Model propertyModel;
        public Model propertyBaseModel;
        public string propertyKey;
        public string propertyBaseKey;

        public override void Start()
        {
            base.Start();
            // Init also calls Start, so the slider is found even if Init runs before Unity's
            // Start.
            slider = this.gameObject.GetComponent<UIProgressBar>();
        }
            
        public override void Init()
        {
            Start();
            switch (propertySource)
            {
                case PropertySource.Player:
                    propertyModel = gameController.player;
                    break;
            }
            switch (propertyBaseSource)
            {
                case PropertyBaseSource.Player:
                    propertyBaseModel = gameController.player;
                    break;
            }

            Refresh();
        }

        public override void Refresh()
        {
            if (propertyModel == null || propertyBaseModel == null)
                Init();
            if (tween == null)
                slider.value = Convert.ToSingle(propertyModel[propertyKey]) / Convert.ToSingle(propertyBaseModel[propertyBaseKey]);
            else
            {
                // Starting from the sprite's current fill makes each change animate from wherever
                // the bar is now.
                tween.from = sprite.fillAmount;
                tween.to = Convert.ToSingle(propertyModel[propertyKey]) / Convert.ToSingle(propertyBaseModel[propertyBaseKey]);
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }
}
