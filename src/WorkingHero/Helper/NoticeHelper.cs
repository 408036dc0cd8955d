/*
 * Shows one notice at a time on a tweened panel and holds the rest back in numbered queues. A call
 * to the full StartNotice either plays the notice at once or copies it into queueList. Playing
 * sets isPlaying, shows the mask, scales and starts the tweens, and launches ResetTweeners.
 * ResetTweeners waits for the longest tween, clears isPlaying and then plays the next notice of
 * the same queue through StartNotice(int). Per-notice callbacks are gathered in noticeCallbacks
 * and run only when their queue is empty, right after that queue's one-shot finish callback; queue
 * 0 plays whenever nothing is playing, while a higher queue waits until StartNotice(int) is called
 * for it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    /// <summary>
    /// 提示面板辅助类
    /// </summary>
    public class NoticeHelper : Helper
    {
        /// <summary>
        /// 面板启用开关
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// 面板对象
        /// </summary>
        public GameObject noticePanel;

        /// <summary>
        /// 背景图片
        /// </summary>
        public UISprite noticeBackground;

        /// <summary>
        /// 文本控件
        /// </summary>
        public UILabel noticeText;

        /// <summary>
        /// 遮罩层
        /// </summary>
        public UISprite mask;

        /// <summary>
        /// 是否正在执行
        /// </summary>
        public bool isPlaying;

        /// <summary>
        /// 队列列表
        /// </summary>
        private Dictionary<int, Queue<Notice>> queueList = new Dictionary<int, Queue<Notice>>();

        /// <summary>
        /// 回调列表
        /// </summary>
        private Dictionary<int, List<System.Action>> noticeCallbacks = new Dictionary<int, List<System.Action>>();

        /// <summary>
        /// 队列结束回调列表
        /// </summary>
        private Dictionary<int, System.Action> queueFinishCallbacks = new Dictionary<int, System.Action>();

        /// <summary>
        /// 默认队列
        /// </summary>
        Queue<Notice> defaultQueue;
        /// <summary>
        /// 一日结束队列
        /// </summary>
        Queue<Notice> dayEndQueue;
        /// <summary>
        /// 战斗结束队列
        /// </summary>
        Queue<Notice> battleEndQueue;
        

        /// <summary>
        /// 等待秒数
        /// </summary>
        public float waitseconds;

        /// <summary>
        /// 开始
        /// </summary>
        void Start()
        {
            base.Start();
        }

        /// <summary>
        /// 开始执行提示
        /// </summary>
        /// <param name="queueIndex"></param>
        /// <param name="queueFinishCallback"></param>
        public void StartNotice(int queueIndex = 0, System.Action queueFinishCallback = null)
        {
            // Only a queue that exists and still holds notices is played; otherwise the finish
            // callback runs at once.
            if (queueList.ContainsKey(queueIndex) && queueList[queueIndex] != null && queueList[queueIndex].Count > 0)
            {
                // A null callback keeps any finish callback already stored for this queue, so the
                // call that ResetTweeners makes to play the next notice does not drop it.
                if (queueFinishCallback != null)
                {
                    queueFinishCallbacks[queueIndex] = queueFinishCallback;
                }
                Notice notice = queueList[queueIndex].Dequeue();
                // The notice is replayed with playback true, so a queue above 0 does not store it
                // again, and its own stored callback, text and type are passed back in. If another
                // notice is playing, the dequeued notice still goes to the end of the same queue.
                StartNotice(notice, queueIndex, notice.callback, notice.replaceText1, notice.type, true);
            } else if (queueFinishCallback != null)
            {
                // With nothing to play, the finish callback runs at once and is not stored.
                queueFinishCallback();
            }
        }
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        public void StartNotice(Notice notice)
        {
            // Plays in queue 0 with no callback, no replacement text and type 0, so the notice
            // shows at once unless another notice is already playing.
            StartNotice(notice, 0, null, null, 0);
        }
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        /// <param name="queueIndex">队列序号</param>
        public void StartNotice(Notice notice, int queueIndex)
        {
            StartNotice(notice, queueIndex, null, null, 0);
        }
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        /// <param name="queueIndex">队列序号</param>
        /// <param name="callback">回调函数</param>
        public void StartNotice(Notice notice, int queueIndex, System.Action callback)
        {
            StartNotice(notice, queueIndex, callback, null, 0);
        }
        
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        /// <param name="queueIndex">队列序号</param>
        /// <param name="replaceText1">文本中替换"&value1&"的文本</param>
        /// <param name="type">提示板类型</param>
        public void StartNotice(Notice notice, int queueIndex, string replaceText1, int type = 0)
        {
            StartNotice(notice, queueIndex, null, replaceText1, type);
        }
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        /// <param name="callback">回调函数</param>
        public void StartNotice(Notice notice, System.Action callback)
        {
            StartNotice(notice, 0, callback, null, 0);
        }
        public void StartNotice(Notice notice, System.Action callback, string replaceText1, int type = 0)
        {
            // The same as the queue-0 overloads above, but with a callback and text for &value1&
            // added.
            StartNotice(notice, 0, callback, replaceText1, type);
        }
        public void StartNotice(Notice notice, string replaceText1, int type = 0)
        {
            StartNotice(notice, 0, null, replaceText1, type);
        }
        /// <summary>
        /// 开始提示
        /// </summary>
        /// <param name="notice">要绑定的提示数据</param>
        /// <param name="queueIndex">队列序号</param>
        /// <param name="callback">回调函数</param>
        /// <param name="replaceText1">文本中替换"&value1&"的文本</param>
        /// <param name="type">提示板类型</param>
        /// <param name="playback">是否是回放</param>
        public void StartNotice(Notice notice, int queueIndex, System.Action callback, string replaceText1, int type, bool playback = false)
        {
            // When disabled, no notice is shown or stored, but the callback still runs right away,
            // so code waiting on it goes on.
            if(!enabled)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            // Cleared on every enabled call, even when the notice is null or only queued.
            gameController.PressedAction = false;
            // Restarts the maximum taken at 231 from zero. A coroutine for a notice already
            // playing received its own copy of the value as an argument, so this reset does not
            // affect it.
            waitseconds = 0;
            // 是否提示数据为空，则退出
            if (notice != null)
            {
                // 是否未能立即执行（已有别的提示正在执行、或此队列应延后执行），则存储并停止
                if (isPlaying || (queueIndex > 0 && playback == false))
                {
                    // A new Notice built from the same jsonNode carries this call's type, callback
                    // and text, and the caller's Notice object is left unchanged. StartNotice(int)
                    // later reads those fields back.
                    Notice noticeCached = new Notice(notice.jsonNode);
                    noticeCached.type = type;
                    noticeCached.callback = callback;
                    noticeCached.replaceText1 = replaceText1;
                    if (!queueList.ContainsKey(queueIndex) || queueList[queueIndex] == null)
                    {
                        queueList[queueIndex] = new Queue<Notice>();
                    }
                    queueList[queueIndex].Enqueue(noticeCached);
                    return;
                }
                // Set before the tweens start, so any StartNotice call made in the meantime goes
                // to a queue.
                isPlaying = true;
                mask.gameObject.SetActive(true);
                
                // Types 1 and -1 use a green or a red tint and raise the panel target to y 100.
                // Type 0 and any other value use white at y 40.
                switch (type)
                {
                    case 1:
                        noticeBackground.color = new Color(105f / 255f, 1f, 168f / 255f);
                        transform.GetComponent<TweenPosition>().to = new Vector3(0f, 100f, 0);
                        break;
                    case -1:
                        noticeBackground.color = new Color(1f, 105f / 255f, 105f / 255f);
                        transform.GetComponent<TweenPosition>().to = new Vector3(0f, 100f, 0);
                        break;
                    case 0:
                        noticeBackground.color = new Color(1f, 1f, 1f);
                        transform.GetComponent<TweenPosition>().to = new Vector3(0f, 40f, 0);
                        foreach (UITweener tween in transform.GetComponents<UITweener>())
                        {
                            // Only type 0 slows the tweens: a 1 s tween becomes 1.5 s, or 2.5 s
                            // for ids starting with playingGuide. ResetTweeners divides by the
                            // same factor afterwards.
                            tween.duration *= (notice.id.StartsWith("playingGuide") ? 2.5f : 1.5f);
                        }
                        break;
                    default:
                        noticeBackground.color = new Color(1f, 1f, 1f);
                        transform.GetComponent<TweenPosition>().to = new Vector3(0f, 40f, 0);
                        break;
                }
                foreach (UITweener tween in transform.GetComponents<UITweener>())
                {
                    // The wait is the longest duration plus delay over all tweens, taken after the
                    // scaling. For example, at type 0, tweens of 0.5 s with a 0.2 s delay and 1 s
                    // with none give max(0.95, 1.5) = 1.5 s.
                    waitseconds = Mathf.Max(waitseconds, tween.duration + tween.delay);
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
                // Only ids found in effectList also play an effect and set an icon on it.
                if (gameController.effectList.ContainsKey(notice.id))
                {
                    gameController.effectList[notice.id].PlayEffect(type);
                    gameController.effectList[notice.id].SetIconSprite(gameController.GetIconRangeIndex(notice.id), null);
                }
                string text = notice.text;
                if (!string.IsNullOrEmpty(replaceText1))
                {
                    // Only the &value1& placeholder is filled; an empty replacement leaves it in
                    // the text.
                    text = text.Replace("&value1&", replaceText1);
                }
                noticeText.text = text;
            } else
            {
                // 是否有回调函数，则直接执行回调
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            // The callback is not run here: ResetTweeners stores it and calls it once the queue
            // runs dry.
            StartCoroutine(ResetTweeners(waitseconds, queueIndex, type, callback, notice));
        }

        /// <summary>
        /// 重置所有动画
        /// </summary>
        /// <param name="seconds"></param>
        IEnumerator ResetTweeners(float seconds, int queueIndex, int type, System.Action callback, Notice notice)
        {
            // Waits for the time worked out at 231 before ending this notice.
            yield return new WaitForSeconds(seconds);

            foreach (UITweener tween in transform.GetComponents<UITweener>())
            {
                tween.ResetToBeginning();
                if (type == 0)
                {
                    // Undoes the factor applied at 221, so tween durations do not grow with each
                    // type-0 notice. It reads the same id, so the factor matches.
                    tween.duration /= (notice.id.StartsWith("playingGuide") ? 2.5f : 1.5f);
                }
            }
            // 是否有回调函数，则传存储
            isPlaying = false;
            // isPlaying must be cleared before the next notice starts, or StartNotice would queue
            // that notice again instead of playing it.
            mask.gameObject.SetActive(false);

            if (callback != null)
            {
                if (!noticeCallbacks.ContainsKey(queueIndex) || noticeCallbacks[queueIndex] == null)
                {
                    noticeCallbacks[queueIndex] = new List<System.Action>();
                }
                // Callbacks pile up per queue while the queue still has notices left.
                noticeCallbacks[queueIndex].Add(callback);
            }
            // 是否目前队列剩余提示已经播放完毕
            if (!queueList.ContainsKey(queueIndex) || queueList[queueIndex] == null || queueList[queueIndex].Count <= 0)
            {
                // 是否那些剩余提示都播放完毕后有设置的回调函数
                if (queueFinishCallbacks.ContainsKey(queueIndex) && queueFinishCallbacks[queueIndex] != null)
                {
                    queueFinishCallbacks[queueIndex]();
                    // The finish callback runs once, before the per-notice callbacks, and is then
                    // set to null so a later empty pass does not run it again.
                    queueFinishCallbacks[queueIndex] = null;
                }
                // 是否本队列提示播放后有回调函数
                if (noticeCallbacks.ContainsKey(queueIndex) && noticeCallbacks[queueIndex] != null)
                {
                    foreach (System.Action callbackInList in noticeCallbacks[queueIndex])
                    {
                        callbackInList();
                    }
                    // The list is replaced after the loop, so each stored callback runs once for
                    // each time its queue drains.
                    noticeCallbacks[queueIndex] = new List<System.Action>();
                }
                // A queue held back while this one played goes on now: queue 0, whose notices
                // wait only for the one playing, or a queue whose playing was asked for.
                foreach (int waiting in new List<int>(queueList.Keys))
                {
                    // The isPlaying check stops a second queue from starting in the same pass,
                    // because a started notice sets isPlaying again. A callback above that started
                    // a notice itself also keeps these queues waiting.
                    if (!isPlaying && queueList[waiting].Count > 0 && (waiting == 0 || queueFinishCallbacks.ContainsKey(waiting) && queueFinishCallbacks[waiting] != null))
                    {
                        StartNotice(waiting);
                    }
                }
            } else
            {
                // Notices remain, so the next one plays at once, and the finish callback stays
                // stored until the last one.
                StartNotice(queueIndex);
            }
        }
    }
}
