/*
 * Holds the index, name and active flag of one response button and picks its button and text style
 * names from that flag.
 */
namespace Cyvatia.Controls.ViewModels
{
    using MiteRia.Data;
    using System;

    public class AgencyResponse
    {
        private String _buttonStyle;
        private String _textStyle;
        
        public AgencyResponse(String index, String name, Boolean active)
        {
            Index = index;
            Name = name;
            Active = active;
        }

        public String Index { get; set; }
        public String Name { get; set; }
        public Boolean Active { get; set; }
        
        /// <summary>
        /// The getter looks only at Active: true gives responseButtonActive, false gives
        /// responseButton.
        /// </summary>
        public String ButtonStyle {
            get
            {
                if (!Active)
                {
                    return "responseButton";
                }
                return "responseButtonActive";
            }
            set { _buttonStyle = value;
                  }
        }
        /// <summary>
        /// Follows the same rule as ButtonStyle, using the text style names.
        /// </summary>
        public String TextStyle {
            get
            {
                if (!Active)
                {
                    return "responseButtonTxt";
                }
                return "responseButtonActiveTxt";
            }
            set { _textStyle = value;
                }
        }
    }
}
