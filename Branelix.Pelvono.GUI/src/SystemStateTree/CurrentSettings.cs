/*
 * Holds the user's current filter selections and turns them into display strings for the UI. The
 * selections are a time moment and interval, trading boards, a security, and either one
 * participant or a set of participant groups. An instance is stored inside SystemState and
 * serialized with it, and CopyTo transfers every value into another instance.
 */
using System;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    public class CurrentSettings
    {
        /// <summary>
        /// All three time fields start at the moment of construction, so a new instance points at
        /// the present until they are changed.
        /// </summary>
        public DateTime CurrentTimeMoment = DateTime.Now;
        public DateTime CurrentTimeIntervalFrom = DateTime.Now;
        public DateTime CurrentTimeIntervalTo = DateTime.Now;

        public bool CurrentBoardsAll = true;
        public string[] CurrentBoards = new string[0];

        public bool CurrentSecurityAll = true;
        public string CurrentSecurityId = "";
        public string CurrentSecurityName = "<нет>";
        public bool CurrentSecurityIsGroup;

        public bool CurrentParticipantAll = true;
        public string CurrentParticipantId = "";
        public string CurrentParticipantName = "<нет>";
        public bool CurrentParticipantIsGroup;
        public int CurrentParticipantType;

        public string CurrentParticipant = "";
        public string[] CurrentParticipantsGroups = new string[0];
        public bool IsRestsFinal;

        /// <summary>
        /// True when no single participant is chosen, meaning the string is empty.
        /// </summary>
        public bool CurrentParticipantsAll
        {
            get { return CurrentParticipant == ""; }
        }

        public bool CurrentParticipantsGroupsAll
        {
            get { return CurrentParticipantsGroups.Length == 0; }
        }

        public string ParticipantsGroups
        {
            get
            {
                // IsRestsFinal chooses which selection the text describes: the group list when
                // true, the single participant when false; an empty selection on the chosen side
                // shows "<Все>".
                if (IsRestsFinal && CurrentParticipantsGroupsAll)
                    return "<Все>";
                if (!IsRestsFinal && CurrentParticipantsAll)
                    return "<Все>";

                string groups = string.Join(", ", CurrentParticipantsGroups);
                // For example, IsRestsFinal true with groups "A" and "B" gives "A, B", while false
                // with participant "X" gives "X".
                return IsRestsFinal ? groups : CurrentParticipant;
            }
        }

        public string SelectedBoards
        {
            get
            {
                // The all-boards flag takes priority over the list; with the flag off and no
                // boards the text is "<нет>", otherwise the board names are joined with a comma
                // and a space.
                if (CurrentBoardsAll)
                    return "<Все>";
                if (CurrentBoards.Length == 0)
                    return "<нет>";

                return string.Join(", ", CurrentBoards);
            }
        }

        public void CopyTo(CurrentSettings copy)
        {
            copy.CurrentParticipantAll = CurrentParticipantAll;
            copy.CurrentParticipantId = CurrentParticipantId;
            copy.CurrentParticipantIsGroup = CurrentParticipantIsGroup;
            copy.CurrentParticipantName = CurrentParticipantName;
            copy.CurrentParticipantType = CurrentParticipantType;
            copy.CurrentSecurityAll = CurrentSecurityAll;
            copy.CurrentSecurityId = CurrentSecurityId;
            copy.CurrentSecurityIsGroup = CurrentSecurityIsGroup;
            copy.CurrentSecurityName = CurrentSecurityName;
            copy.CurrentTimeIntervalFrom = CurrentTimeIntervalFrom;
            copy.CurrentTimeIntervalTo = CurrentTimeIntervalTo;
            copy.CurrentTimeMoment = CurrentTimeMoment;
            // The arrays are cloned, so later changes to one instance's board or group lists do
            // not appear in the other.
            copy.CurrentBoards = (string[])CurrentBoards.Clone();
            copy.CurrentBoardsAll = CurrentBoardsAll;
            copy.IsRestsFinal = IsRestsFinal;
            copy.CurrentParticipantsGroups = (string[])CurrentParticipantsGroups.Clone();
            copy.CurrentParticipant = CurrentParticipant;
        }
    }
}
