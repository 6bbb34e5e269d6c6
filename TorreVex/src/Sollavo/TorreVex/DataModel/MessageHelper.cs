/*
 * Answers whether a user has suppressed a given message and what dialog result was saved for it.
 * It does this by matching the enum's integer value against Message.ID in a stored list.
 */
using System;
using System.Collections.Generic;

namespace Sollavo.TorreVex.DataModel
{
    public static class MessageHelper
    {
        /// <summary>
        /// Messages that can be suppressed by the user
        /// </summary>
        public enum SuppressableMessages
        {
            /// <summary>
            /// Members number 0 to 6 in declaration order, and saved Message IDs hold these
            /// numbers, so reordering or inserting members changes which stored entries match.
            /// </summary>
            None,
            LoginSuccess,
            CurrentlyLoggedIn,
            LogoutSuccess,
            NewVersionModification,
            Offline,
            Online
        }

        public const string MSG_LOGIN_SUCCESS = "You have been successfully logged in.";
        public const string MSG_CURRENTLY_LOGGED_IN = "You are currently logged in.";
        public const string MSG_LOGOUT_SUCCESS = "You have been successfully logged out.";
        public const string MSG_NOT_CURRENTLY_LOGGED_IN = "You are not currently logged in.";

        /// <summary>
        /// Determines if a message is supressed or not.
        /// </summary>
        public static bool IsMessageSuppressed(List<Message> suppressedMessages, SuppressableMessages message)
        {
            bool isMessageSuppressed = false;
            // A null list means that nothing is suppressed.
            if (suppressedMessages != null)
            {
                // Any number of matching entries, duplicates included, gives true; for example,
                // LoginSuccess matches entries with ID 1.
                isMessageSuppressed = (suppressedMessages.FindAll(messageToFind => messageToFind.ID == Convert.ToInt32(message))).Count > 0;
            }

            return isMessageSuppressed;

        }

        /// <summary>
        /// Returns the stored dialog result of a suppressed message, or 0 if it is not suppressed.
        /// </summary>
        public static int GetSuppressedResult(List<Message> suppressedMessages, SuppressableMessages message)
        {
            int dialogResult = 0;
            if (suppressedMessages != null)
            {
                List<Message> results = suppressedMessages.FindAll(messageToFind => messageToFind.ID == Convert.ToInt32(message));
                if (results.Count > 0)
                {
                    // When IDs are duplicated, the first entry in list order wins; a missing list
                    // or no match leaves the result at 0.
                    dialogResult = results[0].DialogResult;
                }
            }

            return dialogResult;

        }
    }
}
