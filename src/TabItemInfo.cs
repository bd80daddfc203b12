/*
 * Builds the list of tab descriptors, each a type tag paired with a caption looked up in the
 * VelbeMex.Properties.Resources resource set. Tabs come in display order: home, then keyboard,
 * then speaker.
 */
using System;
using System.Text;
using System.Resources;
using System.Collections.ObjectModel;
using System.Reflection;

namespace VelbeMex
{
    class TabItemInfo
    {
        public TabItemTypeValues Type { get; set; }

        public string Text { get; set; }

        public TabItemInfo(TabItemTypeValues type, string text)
        {
            Type = type;
            Text = text;
        }
    }

    class TabItemsCreator
    {
        public System.Collections.ObjectModel.Collection<TabItemInfo> create()
        {
            ResourceManager rm = new ResourceManager("VelbeMex.Properties.Resources", Assembly.GetExecutingAssembly());

            System.Collections.ObjectModel.Collection<TabItemInfo> items = new Collection<TabItemInfo>();
            items.Add(new TabItemInfo(TabItemTypeValues.HS, rm.GetString("IDS_HOME")));
            // The keyboard tab is added only when KEYBOARD_TYPE_JP is true, so the list holds
            // either two or three items.
            if (ValroBexUtils.KEYBOARD_TYPE_JP == true)
            {
                items.Add(new TabItemInfo(TabItemTypeValues.KS, rm.GetString("IDS_KEYBOARD_SETTING")));
            }
            items.Add(new TabItemInfo(TabItemTypeValues.SS, rm.GetString("IDS_SPEAKER_SETTING")));
            return items;
        }
    }
}
