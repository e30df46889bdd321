/*
 * Picks a message's template by direction and content. A message with a non-empty DataFileName
 * uses an audio template, and any other message uses a text template.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class PersonDataTemplateSelector : DataTemplateSelector
	{		
		public DataTemplate IncomingMessageTemplate{ get; set; }
		public DataTemplate OutgoingMessageTemplate { get; set; }
        public DataTemplate IncomingAudioTemplate { get; set; }
        public DataTemplate OutgoingAudioTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
            var msg = (ChatMessage)item;
            if (msg.Incoming)
            {
                // A remote file message always has a non-empty DataFileName, because it resolves
                // to the download URL; a text message keeps the default empty name.
                return (msg.DataFileName.Length > 0) ? IncomingAudioTemplate : IncomingMessageTemplate;
            }
            else
            {
                return (msg.DataFileName.Length > 0) ? OutgoingAudioTemplate : OutgoingMessageTemplate;
            }
        }
    }
}
