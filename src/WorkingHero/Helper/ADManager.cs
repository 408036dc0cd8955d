/*
 * Shows Unity Ads videos only after a remote time request succeeds, and routes the ad result to
 * callbacks that callers assign beforehand. CheckShowAd and CheckShowRewardedAd each start a
 * coroutine that first waits on GetConnectionFromServer, which sets the shared isHaveConnect flag,
 * then either shows the ad or falls back to defaultCallback and a notice. HandleShowResult runs
 * the callback for the result, then defaultCallback, then clears all four. The rewarded path also
 * covers the screen with the loading mask while it works.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Xml;
using WorkingHero.Data;

using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    public class ADManager : Helper
    {
        /// <summary>
        /// Callers set these before each show. HandleShowResult nulls all four after one result, so
        /// each assignment serves a single ad.
        /// </summary>
        public System.Action defaultCallback;
        public System.Action finishedCallback;
        public System.Action skippedCallback;
        public System.Action failedCallback;
        public GameObject mask;

        /// <summary>
        /// The number of seconds the time request may run before it counts as failed. It is
        /// measured by adding Time.deltaTime each frame.
        /// </summary>
        private float timeOut = 5f;
        /// <summary>
        /// Only a successful time parse sets this to true. Each show coroutine resets it to false
        /// after reading it, so every check starts again from false.
        /// </summary>
        private bool isHaveConnect;

        public override void Init()
        {
            base.Init();
        }

        public void CheckShowAd()
        {
            StartCoroutine(ShowAd());
        }
        IEnumerator ShowAd()
        {
            yield return StartCoroutine(GetConnectionFromServer());
            if (isHaveConnect)
            {
                isHaveConnect = false;
                // Check if UnityAds ready before calling Show method:
                if (Advertisement.IsReady("video"))
                {
                    var options = new ShowOptions();
                    options.resultCallback = HandleShowResult;
                    Advertisement.Show("video", options);
                }
                else
                {
                    ExecuteCallback(defaultCallback);
                }
            }
            else
            {
                ExecuteCallback(defaultCallback);
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("noNetwork"));
            }
        }

        /// <summary>
        /// The mask is shown before the coroutine starts and is hidden at its end, whichever branch
        /// runs.
        /// </summary>
        public void CheckShowRewardedAd(bool entertainment = false)
        {
            SetLoadingMask(true);
            StartCoroutine(ShowRewardedAd(entertainment));
        }


        IEnumerator ShowRewardedAd(bool entertainment)
        {

            yield return StartCoroutine(GetConnectionFromServer());
            if (isHaveConnect)
            {
                isHaveConnect = false;
                // Check if UnityAds ready before calling Show method:
                if (Advertisement.IsReady("rewardedVideo"))
                {
                    var options = new ShowOptions();
                    options.resultCallback = HandleShowResult;
                    Advertisement.Show("rewardedVideo", options);
                }
                else
                {
                    // When rewardedVideo is not ready, the entertainment flag only shows a notice
                    // and runs no callback. Otherwise the result is treated as Finished, so
                    // finishedCallback and then defaultCallback run as if the ad had been watched.
                    if (entertainment)
                    {
                        gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("homeEntertainmentTooMuch"));
                    }
                    else
                    {
                        HandleShowResult(ShowResult.Finished);
                    }
                }
            }
            else
            {
                ExecuteCallback(defaultCallback);
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("noNetwork"));
            }
            // This runs right after Show is called or a fallback runs. The ad's own result arrives
            // later through resultCallback.
            SetLoadingMask(false);
        }

        void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    UnityEngine.Debug.Log("The ad was successfully shown. " + Advertisement.gameId+" "+Advertisement.testMode);
                    ExecuteCallback(finishedCallback);
                    break;
                case ShowResult.Skipped:
                    UnityEngine.Debug.Log("The ad was skipped before reaching the end. " + Advertisement.gameId + " " + Advertisement.testMode);
                    ExecuteCallback(skippedCallback);
                    break;
                case ShowResult.Failed:
                    UnityEngine.Debug.LogError("The ad failed to be shown. " + Advertisement.gameId + " " + Advertisement.testMode);
                    ExecuteCallback(failedCallback);
                    break;
            }
            // defaultCallback runs after the callback for every result. For example, a skipped ad
            // runs skippedCallback and then defaultCallback.
            ExecuteCallback(defaultCallback);

            defaultCallback = null;
            failedCallback = null;
            skippedCallback = null;
            finishedCallback = null;
        }

        IEnumerator GetConnectionFromServer()
        {
            WWW www = new WWW("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");

            // As an example, at 60 frames per second each step adds about 0.0167. The check
            // exceeds 5 near frame 301, and the loop then breaks.
            float timer = 0f;
            bool failed = false;

            while (!www.isDone)
            {
                if (timer > timeOut)
                {
                    failed = true;
                    break;
                }
                timer += Time.deltaTime;
                yield return null;
            }

            if (failed)
            {
                // A timed-out request is disposed and isHaveConnect stays false.
                www.Dispose();
            }
            else
            {
                if (www != null && !string.IsNullOrEmpty(www.text))
                {
                    try
                    {
                        XmlDocument xml = new XmlDocument();
                        // A null resolver stops LoadXml from fetching external DTDs or entities.
                        xml.XmlResolver = null;
                        xml.LoadXml(www.text);
                        XmlElement xmlNode = xml["timestamp"];
                        // Only the first 10 digits of the time attribute are parsed; a body that
                        // is not XML, a missing element or attribute, or a short value, throws
                        // here and leaves the connection marked as absent.
                        int dateInt = System.Convert.ToInt32(xmlNode.GetAttribute("time").Substring(0, 10));
                        print("Get Connection from server: " + dateInt);
                        isHaveConnect = true;
                    }
                    catch (System.Exception e)
                    {
                        print("Failed to load time from Internet: " + e.Message);
                    }
                }
                www.Dispose();
            }
            
        }

        /// <summary>
        /// The mask must be assigned, or SetActive throws. With no argument, the mask is hidden.
        /// </summary>
        public void SetLoadingMask(bool isLoad = false)
        {
            mask.SetActive(isLoad);
        }
    }

}
