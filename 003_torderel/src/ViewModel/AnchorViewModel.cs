/*
 * Runs the anchor dialog. It holds the wind, terrain, design method, sandwich and schema choices,
 * and through its two commands it turns the Revit document and walls into building geometry XML
 * for AnchorCalculationViewModel. Generate computes the anchors, writes the results back into the
 * geometry, places the objects with progress shown and copies a schedule. ShowReport builds the
 * same input and only asks for a report. The city, wind, terrain and design method lists load
 * lazily the first time they are read. Setters cascade: city sets the wind index, which sets
 * CanGenerate; terrain sets the description, image and number; sandwich sets the schemas; schema
 * sets the sandwich's SelectedAnchors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

using Solveria.Common.UserData;

using torderel.ViewModel.HelperClass;
using torderel.Model.ExternalComputer;
using torderel.View;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace torderel.ViewModel
{
	public class AnchorViewModel : BaseViewModel
	{
        /// <summary>
        /// AnchorCalculation is created before anything else, because the lazy list getters and the
        /// city and terrain setters call it. CityEnabled = true at the end already calls
        /// GetWindArea through the SelectedCityIndex setter.
        /// </summary>
        public AnchorViewModel()
        {
            AnchorCalculation = new AnchorCalculationViewModel();
			
            // CloseWindow raises OnRequestClose before the work starts, so the dialog is asked to
            // close first. Document, Application, UIDocument, Walls and Sandwiches have to be set
            // beforehand, since every step reads them.
            Generate = new Command.VoidCommand( () =>
            {
				CloseWindow();
                ProgressWindow progressWindow = new ProgressWindow(null);
                try
                {
                
                    // Order matters: sandwiches, faces and conditions must be loaded before
                    // GetXmlString builds the library input (a face takes its sandwich id from the
                    // loaded definitions), and results must be read back before objects are placed.
                    var buildingGeometry = new Model.Revit.BuildingGeometry(Document, Application);
					
                    buildingGeometry.LoadSandwichDefinitions( Sandwiches );
					buildingGeometry.LoadFaces(Walls);
                    // The terrain height is divided by 1000 before it is passed on, so 12000
                    // becomes 12. The four trailing zeros are passed as they are.
                    buildingGeometry.SetConditions( SelectedWindIndex, SelectedTerrainIndex, ( TerrainHeight / 1000 ), 0, 0, 0, 0);
						
                    string inputXml = buildingGeometry.GetXmlString();

                    string resultXml = AnchorCalculation.ComputeAnchors( inputXml, GetCalculationStandard() );

                    buildingGeometry.SetDataFromXmlString( resultXml );

                    buildingGeometry.LoadSandwichDefinitions( Sandwiches );

                    // The progress window is created hidden and only shown on the first progress
                    // callback, so if no progress is reported it never appears. Each callback
                    // passes the current step and the total step count on to it.
                    buildingGeometry.CreateAndPlaceEticsObjects(
                        ( step, steps, msg ) => 
                        { 
                            if (!progressWindow.IsVisible) progressWindow.Show();
                            
                            progressWindow.UpdateProgress( step, steps );
                        }, null
                    );
                    
                    progressWindow.Close();

                    // The schedule is copied only after every object has been placed and the
                    // progress window has closed; an exception earlier on skips this step.
                    Model.Revit.ElementImporter elementImporter = new Model.Revit.ElementImporter();
                    elementImporter.CopySchedule(Application, Document, UIDocument);
                }
                catch(Exception ex)
                {
                    if (progressWindow != null)
                    {
                        progressWindow.Close();
                        progressWindow = null;
                    }
                    ShowErrorMsg(ex.Message);
                }
            });
            
            // Builds the same input XML as Generate but does not close the dialog or place
            // objects. Errors from the computation are shown inside GenerateReport, so this catch
            // only sees failures from building the geometry.
            ShowReport = new Command.VoidCommand(() =>
            {
                try
                {
                    var buildingGeometry = new Model.Revit.BuildingGeometry( Document, Application );
					
                    buildingGeometry.LoadSandwichDefinitions( Sandwiches );
					buildingGeometry.LoadFaces(Walls);
                    buildingGeometry.SetConditions( SelectedWindIndex, SelectedTerrainIndex, ( TerrainHeight / 1000 ), 0, 0, 0, 0);
						
                    string inputXml = buildingGeometry.GetXmlString();
                    AnchorCalculation.GenerateReport(inputXml, GetCalculationStandard());
                }
                catch(Exception ex)
                {
                    ShowErrorMsg(ex.Message);
                }
            });

            // CityEnabled = true also sets AreaEnabled to false and runs the city-to-wind mapping
            // for the current city index. CanGenerate is then set to true.
            CityEnabled = true;
            CanGenerate = true;
		}

        /// <summary>
        /// Maps the region and SelectedDesignMethod to a standard code. CZ gives "CSN" for method 0
        /// and "CSN EN" for method 1, and AT gives "ONORM" or "ONORM EN" in the same way. For
        /// example, region AT with method 1 returns "ONORM EN". Any other method index breaks out
        /// of the switch and falls through to "EN", and so do ES and every other region.
        /// </summary>
        protected string GetCalculationStandard()
        {
            switch (App.Region)
            {
                case "CZ":
                    switch (SelectedDesignMethod)
                    {
                        case 0: return "CSN";
                        case 1: return "CSN EN";
                    }
                break;
                case "ES":
                    return "EN";
                case "AT":
                    switch (SelectedDesignMethod)
                    {
                        case 0: return "ONORM";
                        case 1: return "ONORM EN";
                    }
                break;
            }
            return "EN";
        }

		#region "Properties"

        #region Commands

        public ICommand Generate { get; private set; }
        
        public ICommand ShowReport { get; private set; }

        #endregion

        #region View Models

        public AnchorCalculationViewModel AnchorCalculation { get; private set; }

        #endregion

        #region Revit

        public Document Document { get; set; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; set; }

        public UIDocument UIDocument { get; set; }

        /// <summary>
        /// These walls are passed to LoadFaces by both commands.
        /// </summary>
        public IEnumerable<Element> Walls { get; set; }

        #endregion

        #region Wind

        private bool windByCity;
        public bool WindByCity
        {
            get { return windByCity; }
            set { windByCity = value; RaisePropertyChangedEvent("WindByCity"); }
        }
        
        private ObservableCollection<string> cities;
        public ObservableCollection<string> Cities
        { 
            get
            {
                // The list is fetched from the library on first read and kept; assigning a new
                // list replaces it and raises the change notification.
                if (cities == null) cities = AnchorCalculation.GetCities();
                return cities;
            }
            set
            {
                cities = value;
                RaisePropertyChangedEvent("Cities");
            }
        }

        private int selectedCityIndex;
        public int SelectedCityIndex
        {
            get { return selectedCityIndex; }
            set
            {
                selectedCityIndex = value;
                // The library's wind category starts at one, and the list index starts at zero.
                // For example, category 2 becomes SelectedWindIndex 1, and this assignment runs
                // the wind setter's CanGenerate check.
                SelectedWindIndex = AnchorCalculation.GetWindArea( selectedCityIndex ) - 1;
                RaisePropertyChangedEvent("SelectedCityIndex");
            }
        }

        private ObservableCollection<string> windAreas;
        public ObservableCollection<string> WindAreas
        {
            get
            {
                if (windAreas == null) windAreas = AnchorCalculation.GetWinds();
                return windAreas;
            }
            set
            {
                windAreas = value;
                RaisePropertyChangedEvent("WindAreas");
            }
        }

        private int selectedWindIndex;
        public int SelectedWindIndex
        {
            get { return selectedWindIndex; }
            set
            {
                selectedWindIndex = value;
                // A wind index of 4 sets CanGenerate to false and shows a warning box. Any other
                // index sets it back to true.
                CanGenerate = selectedWindIndex != 4; // index 4 - V. area 

                if (!CanGenerate)
                    System.Windows.MessageBox.Show( "Zjednodušený výpočet kotvení nelze provést pro V. větrovou oblast.", "Upozornění", MessageBoxButton.OK, MessageBoxImage.Exclamation );

                RaisePropertyChangedEvent("SelectedWindIndex");
            }
        }

        #endregion

        #region Terrain

        private ObservableCollection<string> terrainCategories;
        public ObservableCollection<string> TerrainCategories
        {
            get
            {
                // The list is assigned before SelectedTerrainIndex is set to 0. The nested
                // GetTerrainCategoryNumber call then reads a loaded list and does not reload it.
                if (terrainCategories == null)
                {
                    terrainCategories = AnchorCalculation.GetTerrains();
                    SelectedTerrainIndex = 0;
                }
                return terrainCategories;
            }
        }

        private int selectedTerrainIndex;
        public int SelectedTerrainIndex
        {
            get
            {
                return selectedTerrainIndex;
            }
            set
            {
                // Each terrain change refreshes the description, the image and the number label in
                // turn, and all three come from the same index.
                selectedTerrainIndex = value;
                
                TerrainDescription = AnchorCalculation.GetTerrainDescription(selectedTerrainIndex);

                int selectedTerrainCategory = selectedTerrainIndex;
                // For region CZ the fallback category is the index plus one, so index 0 falls back
                // to category 1; other regions use the index itself. The fallback is used only
                // when the label contains no digits.
                if (App.Region == "CZ") selectedTerrainCategory = selectedTerrainIndex+1;

                int terrainCategoryNumber = GetTerrainCategoryNumber(selectedTerrainCategory);
                // The image path is relative and uses the category number, so category 3 loads
                // terrain_3.png, and TerrainNumber becomes "3.".
                TerrainImage = new BitmapImage( new Uri( string.Format( "..\\Resources\\terrain_{0}.png", terrainCategoryNumber ), UriKind.Relative ) );
                TerrainNumber = terrainCategoryNumber.ToString() + ".";

                RaisePropertyChangedEvent("SelectedTerrainIndex");
            }
        }

        protected int GetTerrainCategoryNumber(int terrainIndex)
        {
            // Takes the first run of digits in the label at the current selected index, so a label
            // such as "Category 2" gives 2. The argument is returned only when no digits are
            // found.
            Match match = Regex.Match(TerrainCategories[selectedTerrainIndex], @"(\d+)");
            if (match.Success)
            {
                return int.Parse(match.Groups[1].Value);
            }
            return terrainIndex;
        }

        private string terrainDescription;
        public string TerrainDescription{
            get{ return terrainDescription; }
            set{ terrainDescription = value; RaisePropertyChangedEvent("TerrainDescription"); }
        }

        private BitmapImage terrainImage;
        public BitmapImage TerrainImage{
            get{ return terrainImage; }
            set{ terrainImage = value; RaisePropertyChangedEvent("TerrainImage"); }
        }

        private string terrainNumber;
        public string TerrainNumber{
            get{ return terrainNumber; }
            set{ terrainNumber = value; RaisePropertyChangedEvent("TerrainNumber"); }
        }

        private double terrainHeight;
        public double TerrainHeight
        {
            get { return terrainHeight; }
            set
            {
                terrainHeight = value;

                RaisePropertyChangedEvent("TerrainHeight");
            }
        }

        #endregion

        #region Sandwiches

        private ObservableCollection<SandwichAnchorViewModel> sandwiches;
        public ObservableCollection<SandwichAnchorViewModel> Sandwiches
        {
            get { return sandwiches; }
            set{
                sandwiches = value;
                RaisePropertyChangedEvent("Sandwiches");

                // The first sandwich is chosen automatically only when nothing is selected yet and
                // the new list is not empty; that selection then fills Schemas.
                if (SelectedSandwich == null && sandwiches.Count>0)
                {
                    SelectedSandwich = sandwiches.FirstOrDefault();
                }
            }
        }

        private SandwichAnchorViewModel selectedSandwich;
        public SandwichAnchorViewModel SelectedSandwich
        {
            get { return selectedSandwich; }
            set
            {
                selectedSandwich = value;
                RaisePropertyChangedEvent("SelectedSandwich");

                // update schemas
                UpdateSchemas(selectedSandwich);
            }
        }

        private bool cityEnabled;
        public bool CityEnabled
        {
            get { return cityEnabled; }
            set
            {
                cityEnabled = value;
                AreaEnabled = !cityEnabled;
                // Setting the city index to its own value runs the setter again, so turning the
                // city choice on recomputes the wind index from the current city.
                if (cityEnabled) SelectedCityIndex = selectedCityIndex;
                    RaisePropertyChangedEvent("CityEnabled");
            }
        }

        private bool areaEnabled;
        public bool AreaEnabled
        {
            get { return areaEnabled; }
            set
            {
                areaEnabled = value;
                RaisePropertyChangedEvent("AreaEnabled");
            }
        }

        private bool canGenerate;
        public bool CanGenerate
        {
            set
            {
                canGenerate = value;
                RaisePropertyChangedEvent("CanGenerate");
            }
            get { return canGenerate; }
        }

        #endregion

        #region Schemas

        private ObservableCollection<AnchorSchema> schemas;
        public ObservableCollection<AnchorSchema> Schemas
        {
            get { return schemas; }
            set
            {
                schemas = value;
                RaisePropertyChangedEvent("Schemas");
            }
        }

        private int selectedSchemaIndex;
        public int SelectedSchemaIndex
        {
            get { return selectedSchemaIndex; }
            set
            {
                selectedSchemaIndex = value;
                RaisePropertyChangedEvent("SelectedSchemaIndex");
            }
        }

        private AnchorSchema selectedSchema;
        public AnchorSchema SelectedSchema
        {
            get { return selectedSchema; }
            set
            {
                selectedSchema = value;
                RaisePropertyChangedEvent("SelectedSchema");

                UpdateAnchorFromSchema(selectedSchema);
            }
        }

        #endregion

        #region Design and calculation methods

        private List<string> designMethods;
        public List<string> DesignMethods
        {
            get
            {
                // The list is built once, the first time it is read, from the region's localized
                // strings. Its order matches the method indexes used in GetCalculationStandard. ES
                // and the default case have a single entry at index 0.
                if (designMethods == null)
                {
                    switch (App.Region)
                    {
                        case "CZ": 
                            designMethods = new List<string>() { 
                                Strings["STR_DESIGN_CSN"], 
                                Strings["STR_DESIGN_CSN_EN"] 
                            };
                            break;
                        case "ES": 
                            designMethods = new List<string>() { 
                                Strings["STR_DESIGN_ES"]
                            };
                            break;
                        case "AT": 
                            designMethods = new List<string>() { 
                                Strings["STR_DESIGN_AT"], 
                                Strings["STR_DESIGN_AT_EN"] 
                            };
                            break;
                        default: 
                            designMethods = new List<string>() { 
                                Strings["STR_DESIGN_METHOD"]
                            };
                        break;
                    }
                } 
                return designMethods;
            }
        }

        private int selectedDesignMethod;
        public int SelectedDesignMethod
        {
            get { return selectedDesignMethod; }
            set
            {
                selectedDesignMethod = value;
                RaisePropertyChangedEvent("SelectedDesignMethod");
            }
        }

        #endregion

        #endregion

        #region "methods"

        /// <summary>
        /// Collects each schema number used by the sandwich's anchors once, in order of first
        /// appearance. For example, anchors with schemas 1, 0, 1 give the list W-schema, T-schema.
        /// </summary>
        protected void UpdateSchemas(SandwichAnchorViewModel selectedSandwich)
        {
            // get distinct schemas
            IEnumerable<int> allSchemas = selectedSandwich.Anchors.Select(a => a.Schema).Distinct();

            // create schemas
            ObservableCollection<AnchorSchema> loaded = new ObservableCollection<AnchorSchema>();
            foreach(int schema in allSchemas)
            {
                loaded.Add(GetSchema(schema));
            }
            // update list of schemas
            Schemas = loaded;
        }

        /// <summary>
        /// Known numbers 0 to 2 get a letter and a name. Any other number gets an empty
        /// AnchorSchema, whose Index is 0 and whose Name is null.
        /// </summary>
        protected AnchorSchema GetSchema(int index)
        {
            switch (index)
            {
                case 0: return new AnchorSchema() { Index = index, Character = 'T', Name = "T-schema" };
                case 1: return new AnchorSchema() { Index = index, Character = 'W', Name = "W-schema" };
                case 2: return new AnchorSchema() { Index = index, Character = 'P', Name = "In Plattenachse" };
                default: return new AnchorSchema();
            }
        }

        /// <summary>
        /// Rebuilds the sandwich's SelectedAnchors from every anchor whose Schema equals the
        /// schema's Index, and that replacement raises SelectedAnchors on the sandwich.
        /// </summary>
        protected void UpdateAnchorFromSchema(AnchorSchema selectedSchema)
        {
            // get schema specific anchors
            SelectedSandwich.SelectedAnchors = new ObservableCollection<Anchor>(
                SelectedSandwich.Anchors.Where(x => x.Schema == selectedSchema.Index)
            );
        }

		#endregion
    }
}
