using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// One step of the new-player tutorial from Data/tutorialData. method names the
    /// TutorialManager method that sets the delegates up; gameEvent names the GameEvent that
    /// starts the step, with trigger the payload it must carry (empty accepts any). title and text
    /// are shown in the tutorial popup. Substeps are keyed by their own key.
    /// </summary>
    public class TutorialStep
    {
        public string key;
        public string trigger;
        public string gameEvent;
        public string method;
        public string title;
        public string text;
        public Dictionary<string, TutorialStep> substeps = new Dictionary<string, TutorialStep>();

        /// <summary>
        /// Progress saved on the server; 1 means done.
        /// </summary>
        public QuestData questData;

        public Func<bool> EvalutationDelegate;
        public Action StartDelegate;
        public Action FinishedDelegate;

        public TutorialStep(Dictionary<string, object> data)
        {
            key = Util.GetString(data, "key");
            trigger = Util.GetString(data, "trigger");
            gameEvent = Util.GetString(data, "gameEvent");
            method = Util.GetString(data, "method");
            title = Util.GetString(data, "title", string.Empty);
            text = Util.GetString(data, "text", string.Empty);

            List<object> list = Util.GetList(data, "substeps") ?? new List<object>();
            foreach (object item in list)
            {
                TutorialStep substep = new TutorialStep(item as Dictionary<string, object>);
                substeps.Add(substep.key, substep);
            }
        }
    }
}
