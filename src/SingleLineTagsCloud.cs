/*
 * Two template selectors for tag views. The first picks the Me or person tag template from the
 * container's binding context, ignoring the item. The second returns the empty-scroll tags cloud
 * template for every item.
 */
using System;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    public class TagDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MeTagTemplate { get; set; }
        public DataTemplate PersonTagTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A binding context that is not a Me, including null, gets the person template.
            if ((container.BindingContext is Me) == false)
            {
                return PersonTagTemplate;
            }
            return MeTagTemplate;
        }
    }
    class TagsCloudContentSelector : DataTemplateSelector
    {
        public DataTemplate dtTagsCloudInEnlarge { get; set; }
        public DataTemplate dtEmptyTagsCloudInScroll { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                try
                {
                    // A null Parent anywhere along this chain throws, and the catch lets the
                    // method reach the same return.
                    var ancestor = (container as Element).Parent.Parent.Parent.Parent;
                }
                catch (Exception)
                {
                }
            }

            return dtEmptyTagsCloudInScroll;
        }
    }
}
