/*
 * Holds one sandwich's data and its anchor list for the dialog, along with the anchors shown for
 * the chosen schema and the anchor currently selected. The selected anchor's Nrk is kept in line
 * with NrkUser: the user value is used only when it lies strictly between zero and the anchor's
 * InSituForce, and InSituForce is used in every other case. Both the SelectedAnchor and NrkUser
 * setters apply this rule, so changing either one updates Nrk.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Solveria.Common.UserData;

using System.Xml.Serialization;

namespace torderel.ViewModel
{
	public class SandwichAnchorViewModel : BaseViewModel
    {
        public int Id { get; set; }
        
        public string SandwichName{get;set;}
        
        public string Insulation{get;set;}

        public string Substrate { get; set; }

		public List<Anchor> Anchors { get; set; }
        
        private ObservableCollection<Anchor> selectedAnchors;
        public ObservableCollection<Anchor> SelectedAnchors
        {
            get{ return selectedAnchors;}
            set{ selectedAnchors=value; RaisePropertyChangedEvent("SelectedAnchors");}
        }

        private Anchor selectedAnchor;
        public Anchor SelectedAnchor
        {
            get{ return selectedAnchor; }
            set
            {
                selectedAnchor = value;

                if (selectedAnchor != null)
                {
                    // For example, with InSituForce 1.5, an NrkUser of 1.2 sets Nrk to 1.2, while
                    // 2.0 or 0 sets it to 1.5. A value equal to InSituForce also gives
                    // InSituForce.
                    if (NrkUser > 0.0 && NrkUser < selectedAnchor.InSituForce)
                        selectedAnchor.Nrk = NrkUser;
                    else
                        selectedAnchor.Nrk = selectedAnchor.InSituForce;
                }

                RaisePropertyChangedEvent("SelectedAnchor");
            }
        }

        double nrkUser;
        public double NrkUser
        {
            get
            {
                return nrkUser;
            }
            set
            {
                nrkUser = value;
                // Zero or less means no user value, and Nrk goes back to InSituForce. With no anchor
                // selected, only the stored value changes.
                if ((SelectedAnchor != null) && (nrkUser > 0) && (nrkUser < SelectedAnchor.InSituForce))
                {
                    SelectedAnchor.Nrk = nrkUser;
                }
                else if (SelectedAnchor != null)
                {
                    SelectedAnchor.Nrk = SelectedAnchor.InSituForce;
                }
                RaisePropertyChangedEvent("NrkUser");
            }
        }
    }
}
