/*
 * Holds one inbox message parsed from a server dictionary, including result, transaction and link
 * sub-records that stay null when their keys are absent. The message_type text is parsed into the
 * Type enum on every read of MessageType, and IconString uses that value to choose an inbox icon
 * path. Two messages are equal when their ids match, whatever their other fields hold.
 */
using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    [System.Serializable]
    public class MailData : IEquatable<MailData>
    {
        public string id;
        public string from_id;
        public string to_id;
        public string subject;
        public string content;
        public string message_type;
        public string reward_image;
        public string image;
        public TransactionItem[] transaction;
        public LinkData link;
        public ResultData result;
        public bool is_read;
        public long sent_ts;

        public enum Type { event_results = 0, message = 1, daily_allowance = 2, gift = 3, offer = 4 };

        public MailData()
        {
        }

        public MailData( Dictionary<string, object> data )
        {
            // A null dictionary leaves every field at its default.
            if ( data == null ) { return; }

            id = Util.GetString( data, "id" );
            from_id = Util.GetString( data, "from_id" );
            to_id = Util.GetString( data, "to_id" );
            subject = Util.GetString( data, "subject" );
            content = Util.GetString( data, "content" );
            message_type = Util.GetString( data, "message_type" );
            reward_image = Util.GetString( data, "reward_image" );

            // The image field is read from the "image_url" key, not "image".
            image = Util.GetString( data, "image_url" );

            Dictionary<string, object> dictBuffer = Util.GetDict( data, "result" );
            if ( dictBuffer != null )
            {
                result = new ResultData( dictBuffer );
            }

            List<object> transactionListBuffer = Util.GetList( data, "transaction" );
            if ( transactionListBuffer != null )
            {
                transaction = new TransactionItem[transactionListBuffer.Count];

                // Each list entry becomes one TransactionItem, in the same order.
                for ( int i = 0; i < transactionListBuffer.Count; ++i )
                {
                    transaction[i] = new TransactionItem( transactionListBuffer[i] as Dictionary<string, object> );
                }
            }

            Dictionary<string, object> linkBuffer = Util.GetDict( data, "link" );
            if ( linkBuffer != null )
            {
                link = new LinkData( linkBuffer );
            }

            is_read = Util.GetBool( data, "is_read" );
            sent_ts = Util.GetLong( data, "sent_ts" );
        }

        public Type MessageType
        {
            get
            {
                Type messageType = Type.event_results;
                try
                {
                    // Parsing ignores case, so "Gift" gives gift, and a numeric string such as "3"
                    // also parses, giving gift; empty text gives event_results, and an unknown
                    // name is written to the console and falls back to event_results.
                    messageType = (Type) ( string.IsNullOrEmpty( message_type ) ? 0 : Enum.Parse( typeof( Type ), message_type, true ) );
                }
                catch ( ArgumentException )
                {
                    Console.WriteLine( "'{0}' is not a member of the MailData.Type enumeration.", message_type );
                }
                return messageType;
            }
        }

        static readonly string kIconPath = "UI/Textures/Inbox/";
        
        private static Dictionary<Type, string> mailIcons = new Dictionary<Type, string>()
        {
            { Type.daily_allowance, "DailyRewardIcon" },
            { Type.event_results, "ResultsIcon" },
            { Type.message, "MessageIcon" }
        };
        
        public string IconString 
        { 
            get
            {
                // Types without an icon entry, namely gift and offer, get
                // "UI/Textures/Inbox/MessageIcon".
                if ( mailIcons.ContainsKey( MessageType ) )
                {
                    return kIconPath + mailIcons[MessageType];
                }
                else
                {
                    return kIconPath + mailIcons[Type.message];
                }
            }
        }

        public override string ToString()
        {
            return string.Format( "[MailData: MessageType={0}, subject={1}, content={2}]", MessageType, subject, content );
        }

        public bool Equals( MailData other )
        {
            return other != null && this.id == other.id;
        }

        public override bool Equals( object obj )
        {
            return this.Equals( obj as MailData );
        }

        public override int GetHashCode()
        {
            // The hash comes from id alone to agree with Equals, so id must be set before the
            // message is hashed.
            return id.GetHashCode();
        }
    }
}
