using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Controller {
    /// <summary>
    /// The main menu: starts a new game or resumes the live save, keeps the volume settings, and
    /// uploads saves to the save service.
    /// </summary>
    public class MainController : MonoBehaviour {
        public GameObject objMenuPanel;
        public GameController gameController;
        public UIProgressBar musicSlider;
        public UIProgressBar soundSlider;
        // The save service's address: a setting, filled by the start.
        public string uploadUrl;
        public bool uploadSuccess;

        /// <summary>
        /// Shows the menu with the stored volumes; ExitToMainMenu calls it again after an ending.
        /// </summary>
        public void Start() {
            objMenuPanel.SetActive(true);
            if (musicSlider != null && PlayerPrefs.HasKey("musicVol")) {
                musicSlider.value = PlayerPrefs.GetFloat("musicVol");
            }
            if (soundSlider != null && PlayerPrefs.HasKey("soundVol")) {
                soundSlider.value = PlayerPrefs.GetFloat("soundVol");
            }
        }

        /// <summary>
        /// The start button: resumes the live save when PlayerPrefs holds one, else begins a new
        /// game from Data/player.json.
        /// </summary>
        public void StartGame() {
            string saveKey = "save_" + SystemInfo.deviceUniqueIdentifier;
            Player player = PlayerPrefs.HasKey(saveKey) ? new Player(JSON.Parse(PlayerPrefs.GetString(saveKey))) : new Player();
            objMenuPanel.SetActive(false);
            gameController.Init(player);
        }

        /// <summary>
        /// Posts the save to the save service. uploadSuccess tells whether it answered without an
        /// error; the callback runs whatever the answer.
        /// </summary>
        public IEnumerator Upload(string save, Action callback) {
            WWWForm form = new WWWForm();
            form.AddField("save", save);
            WWW www = new WWW(uploadUrl, form);
            yield return www;
            uploadSuccess = string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text);
            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// The music slider: stores the volume and sets the sources GameController.Start sets.
        /// </summary>
        public void OnMusicVolumeChanged() {
            float volume = musicSlider.value;
            PlayerPrefs.SetFloat("musicVol", volume);
            PlayerPrefs.Save();
            gameController.GetComponent<AudioSource>().volume = volume;
            objMenuPanel.GetComponent<AudioSource>().volume = volume;
        }

        /// <summary>
        /// The sound slider: stores the volume and sets the sources GameController.Start sets.
        /// </summary>
        public void OnSoundVolumeChanged() {
            float volume = soundSlider.value;
            PlayerPrefs.SetFloat("soundVol", volume);
            PlayerPrefs.Save();
            gameController.battleController.battleSoundController.OnBattleSoundValueChanged(volume);
            gameController.buttonSoundController.playSource.volume = volume;
        }
    }
}
