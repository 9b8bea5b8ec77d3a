/*
 * Lets the user view and change the stored region. The constructor builds the label from the
 * region_key preference, run through StringModifiers, or shows Unknown. GetData loads the region
 * table from App.MobileService, sorts the names and publishes them as Regions. Picking an index
 * copies that name into Region and enables saving. The save command writes the name back to
 * region_key with spaces removed, updates the label and disables saving until another pick.
 */
using GalriRex.Models;
using Region = GalriRex.Models.Region;
using GalriRex.Utils;
using GalriRex.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalriRex.ViewModels
{
    public class RegionSettingsViewModel : BaseVM
    {
        int regionsSelectedIndex;
        public ObservableCollection<string> Regions { get; set; }
        public string Region { get; set; }
        /// <summary>
        /// Backing value of SaveEnabled. The constructor writes it directly, so no change
        /// notification is raised there.
        /// </summary>
        bool saveEnabled { get; set; }
        string labelRegionText { get; set; }
        private string _btnSaveRegionText = "Save Region";
        
        public RegionSettingsViewModel()
        {
            Region = Preferences.Get("region_key", null);
            if (Region != null)
            {
                // Saved values have no spaces because SaveUserPreferences strips them; the label
                // shows the value after SeparateDoubleWordRegion.
                SetLabelText(StringModifiers.SeparateDoubleWordRegion(Region));
            }
            else
            {
                SetLabelText("Unknown");
            }
            saveEnabled = false;
        }

        /// <summary>
        /// A failed fetch is only written to the console. The list then stays empty, so Regions
        /// keeps its previous value, which is null before the first successful load.
        /// </summary>
        public async Task GetData()
        {
            List<Region> regionList = new List<Region>();
            List<string> regionNamesList = new List<string>();

            try
            {
                regionList = await App.MobileService.GetTable<Region>().ToListAsync();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            if (regionList.Count > 0)
            {
                foreach (Region region in regionList)
                {
                    regionNamesList.Add(region.RegionName);
                }
                // Picker indexes refer to this sorted order, which RegionsSelectedIndex relies on
                // when it reads Regions.
                regionNamesList.Sort();
                Regions = new ObservableCollection<string>(regionNamesList);
                // Regions has a plain auto-setter, so the picker binding only sees the new
                // collection because of this explicit notification.
                OnPropertyChanged("Regions");
            }            
        }

        public int RegionsSelectedIndex
        {
            get
            {
                return regionsSelectedIndex;
            }
            set
            {
                if (regionsSelectedIndex != value)
                {
                    regionsSelectedIndex = value;
                    OnPropertyChanged("RegionsSelectedIndex");

                    // An index of -1 means no selection. It is stored, but Region and the save
                    // button are left unchanged.
                    if (regionsSelectedIndex >= 0)
                    {
                        Region = Regions[regionsSelectedIndex];
                        // Turns a label left at "Saved!" by an earlier save back into "Save
                        // Region".
                        BtnSaveRegionText = "Save Region";
                        SaveEnabled = true;
                    }
                }
            }
        }

        public string LabelRegionText
        {
            get
            {
                return labelRegionText;
            }
            set
            {
                if (labelRegionText != value)
                {
                    labelRegionText = value;
                    OnPropertyChanged("LabelRegionText");
                }
            }
        }

        public bool SaveEnabled
        {
            get
            {
                return saveEnabled;
            }
            set
            {
                if (saveEnabled != value)
                {
                    saveEnabled = value;
                }
                // Raised even when the value has not changed.
                OnPropertyChanged("SaveEnabled");
            }
        }

        /// <summary>
        /// A new Command is built on every read. Saving stores the name without spaces, but the
        /// label uses Region as picked. For example, "North Shore" is saved as "NorthShore" and
        /// shown as "Current region: North Shore".
        /// </summary>
        public Command SaveRegionCommand
        {
            get
            {
                return new Command(() =>
                {
                    SaveUserPreferences(Region);
                    SetLabelText(Region);
                    BtnSaveRegionText = "Saved!";
                });
            }
        }

        void SetLabelText(string region)
        {
            LabelRegionText = "Current region: " + region;
        }

        void SaveUserPreferences(string region)
        {
            // Removes every space from the local copy only; the Region property keeps its spaces.
            region = region.Replace(" ", string.Empty);
            Preferences.Set("region_key", region);
            SaveEnabled = false;
        }

        public string BtnSaveRegionText
        {
            get => _btnSaveRegionText;
            set => SetProperty(ref _btnSaveRegionText, value);
        }
    }
}
