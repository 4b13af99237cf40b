/*
 * Runs the in-game tutorial window. Awake builds a fixed, ordered array of tutorial sequences,
 * each a name plus a chain of configured steps, and gives each sequence its own lesson button in
 * the list panel. Clicking a button disables it, hides the list, shows the step panel and advances
 * into that sequence. Update then polls the active step every frame. A finished step either
 * advances on its own or enables the next-step button, depending on the step. When the sequence
 * reports that it cannot advance, the window clears the active sequence and returns to the list.
 */
using System.Collections.Generic;
using Parkitect.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /*
     * UI window for tutorials.
     */

    public class TutorialWindow : UIWindow
    {
        /// <summary>
        /// Container for the lesson buttons. It is visible only while no sequence is running, and
        /// startSequence and goToNextStep toggle it opposite to tutorialSteps.
        /// </summary>
        [SerializeField] private RectTransform tutorialList = null;

        /// <summary>
        /// Template lesson button from the inspector. It serves as the first lesson button, and
        /// Awake clones it for every other sequence.
        /// </summary>
        [SerializeField] private Button lessonButton = null;

        /// <summary>
        /// Panel that holds the step text and controls. It is hidden in list mode and shown while a
        /// sequence is active.
        /// </summary>
        [SerializeField] private RectTransform tutorialSteps = null;
        /// <summary>
        /// Receives the active step's description after key tokens are replaced. goToNextStep is
        /// the only place it is written.
        /// </summary>
        [SerializeField] private TextMeshProUGUI tutorialText = null;
        /// <summary>
        /// Shown only for steps that do not continue automatically. Update makes it clickable once
        /// the active step reports it is finished.
        /// </summary>
        [SerializeField] private Button goToNextStepButton = null;
        /// <summary>
        /// Used only as the anchor transform for the quit confirmation bubble in onQuit.
        /// </summary>
        [SerializeField] private Button quitButton = null;

        /// <summary>
        /// Parallel to tutorialSequences: lessonButtons[i] starts tutorialSequences[i].
        /// startTutorial relies on that matching index to disable the right button.
        /// </summary>
        private List<Button> lessonButtons = new List<Button>();

        /// <summary>
        /// Expression-bodied, so I18N.GetString runs on every read. Awake reads it once per station
        /// step while building the steps, and the four station steps each keep the string returned
        /// at that moment.
        /// </summary>
        public string TextTrackStepBuildStation => 
            I18N.GetString("Coaster trains stop inside the station, and the length of the station determines how " +
                           "long the coaster trains can be.\n\nBuild 4 station tiles so we can have longer trains.");

        /// <summary>
        /// Shared by the five lift-hill steps: one that requires a height change of 0.5 and four
        /// that require straight segments. Those five match the "5 up slope segments" the text asks
        /// for.
        /// </summary>
        public string TextTrackStepBuildLift => I18N.GetString(
            "Since this coaster gains speed due to gravity, we need to bring it up to a hill first.\n\n" +
            "Enable the lift hill option and build 5 up slope segments.");

        /// <summary>
        /// Shared by the four downhill steps after the lift: one with a required height change of
        /// -0.5 followed by three straight ones. That count matches the "4 downward slopes" in the
        /// text.
        /// </summary>
        public string TextTrackStepBuildFirstDrop => I18N.GetString(
            "Now we disable the lift hill so that the train can move freely, and it's time for the first drop!\n\n" +
            "Build 4 downward slopes.");

        /// <summary>
        /// Null means list mode. Update does nothing then, and goToNextStep must not be called,
        /// because it dereferences this field on its first line.
        /// </summary>
        private TutorialSequence activeSequence = null;
        /// <summary>
        /// Built once in Awake. Its order sets the order of the lesson buttons and the indices that
        /// startTutorial accepts.
        /// </summary>
        private TutorialSequence[] tutorialSequences;

        /// <summary>
        /// Builds all sequences and lesson buttons before any frame runs, so Update and the button
        /// handlers always find tutorialSequences and lessonButtons filled.
        /// </summary>
        protected override void Awake()
        {
            // Runs the base window setup before this window adds its own state.
            base.Awake();

            // Seven sequences in display order, each holding its steps in the order they are
            // played. Every step is configured by chained setters that return the step:
            // setDescription sets the text that goToNextStep later shows, and setPreconditions
            // lists setup objects such as camera pans, build-area limits and highlighted UI
            // element names. A step with setContinueAutomatically(false) waits for the player to
            // press goToNextStepButton even after it is finished. Descriptions contain bracketed
            // tokens such as [[CameraPanDrag]] that are resolved only at display time. All strings
            // pass through I18N.GetString here, during Awake.
            tutorialSequences = new[]
            {
                new TutorialSequence(
                    I18N.GetString("Camera controls"),
                        new StepMoveCamera().setDescription(I18N.GetString("Let's start with moving the view around.\n" +
                                                                "Hold [[CameraPanDrag]] and move the mouse, or use the [[CameraMoveUp]][[CameraMoveLeft]][[CameraMoveDown]][[CameraMoveRight]]/arrow keys.")),
                        new StepRotateCamera().setDescription(I18N.GetString("Now rotate the view!\n" +
                                                                   "Hold <b>Left Alt</b> + [[CameraPanDrag]] and move the mouse to the left or right. If you move the mouse up or down the camera gets tilted.\n" +
                                                                   "You can also simply use the [[CameraRotateLeft]]/[[CameraRotateRight]] keys. If you additionally hold <b>Left Alt</b> it will rotate smoothly.")),
                        new StepZoom().setDescription(I18N.GetString("Zooming works by using the mouse wheel, or using the [[CameraZoomIn]]/[[CameraZoomOut]] keys.")),
                        new StepText().setDescription(I18N.GetString("That's pretty much all there is to it!"))
                ),
                new TutorialSequence(
                    I18N.GetString("Building controls"),
                        new StepText().setDescription(I18N.GetString("If you want to build a theme park, you really should know how building works! Fortunately it's not too difficult.\n" +
                                                          "The controls are mostly the same whether you build a shop, a ride or anything else, but for this example let's try building some decoration.")),
                        new StepBuildDeco().setDescription(I18N.GetString("Open the deco menu from the bottom menu bar.\nPick something you like and place it anywhere in the park using the left mouse button.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonDeco")
                            ),
                        new StepDestructDeco().setContinueAutomatically(false).setDescription(I18N.GetString("As long as any building tool is open and your cursor looks like <sprite=\"ui_cursor_construction\" name=\"ui_cursor_construction\"> you can destroy things with a right click.\n" +
                            "If you hold the right click and move the mouse around it will continue destroying things, but only objects that belong to the same category as the one you initially clicked on. This is useful for quickly destroying only a bunch of rocks without having to be afraid of destroying anything else!\n" +
                            "Alternatively, you can also use the bulldozer tool from the bottom menu bar. That one is mostly useful for destroying a large amount of things at once.\n" +
                            "You get a full refund for destroyed objects for quite a while after they have been built, so don't be afraid to experiment!\n\n" +
                            "Try destroying the deco object you previously built to continue!")).setPreconditions(
                                new PreconditionHighlightUI("MenuButtonBulldozer")
                            ),
                        new StepText().setDescription(I18N.GetString("By the way, you might have noticed a text box in the top right corner of the screen whenever you are using a tool. It lists all the relevant controls for that tool, so if you ever forget anything while playing keep an eye on that area.\n" +
                                                                    "For example, it will tell you that you can rotate objects using [[BuildingRotateObject]]. That's really good to know!\n" +
                                                                    "You can disable these control hints in the settings if you want to.")).setPreconditions(
                            new PreconditionControlHint("ControlHintsNotice"),
                            new PreconditionHighlightUI("ControlHints")
                            ),
                        new StepBuildRaised().setContinueAutomatically(false).setDescription(I18N.GetString("Most things can be raised up or down by holding [[BuildingChangeHeight]] and moving the mouse up or down.\n" +
                                                    "You can also use [[BuildingSnapToHeight]] to raise the object to the same height as whatever is below your mouse cursor.\n\n" +
                                                    "Try placing something (for example a rock) above this blue cube here.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(66, 3, 84)),
                            new PreconditionLimitBuildArea(65, 83, 67, 85)
                            ),
                        new StepText().setDescription(I18N.GetString("Finally, here are some quick tips for building deco specifically!\n" +
                                                                    "You can find the Object Pipette tool near the top of the deco builder window, which lets you quickly clone any deco object that's already in the park. This can speed up building a lot!\n" +
                                                                    "Give it a try if you want.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonDeco"),
                            new PreconditionHighlightUI("DecoBuilderPipette")
                            ),
                        new StepText().setDescription(I18N.GetString(
                            "Many deco objects can be placed freely, but when holding [[BuildingSnapToGrid]] they will snap to a grid which is super handy for placing objects very precisely.\n" +
                            "You can change the grid size by holding [[BuildingSnapToGrid]] and hitting a number key.")
                        )
                    ),
                new TutorialSequence(
                    I18N.GetString("Your first ride"),
                    new StepText().setDescription(I18N.GetString("Rides are the most important thing in a theme park of course!\n" +
                                                                "There are very big and intense rides like rollercoasters, but also smaller, much less intense rides.\n" +
                                                                "Rollercoasters attract many new guests to the park and most people love them.\n" +
                                                                "Guests are different though. Some people prefer the less intense rides and ideally your park should offer something for everyone!\n" +
                                                                "Since this park already has many intense rides let's take a look at how to build a simple calm ride.")),
                        new StepBuildAttraction<Carousel>(3).setDescription(I18N.GetString("Let's go with a real classic, the Carousel!\n\n" +
                                                                "Select the Carousel from the rides menu in the bottom menu bar and place it in the highlighted area.\n" +
                                                                "You can rotate the ride with [[BuildingRotateObject]].")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(69, 3, 75)),
                            new PreconditionLimitBuildArea(68, 74, 71, 77),
                            new PreconditionHighlightUI("MenuButtonAttractions")
                            ),
                        new StepBuildBlock<Entrance>(67,3,74, true).setDescription(I18N.GetString("Great! Next, we need to place the ride entrance so guests can get onto the ride.\nPut it into the highlighted area.")).setPreconditions(
                            new PreconditionHighlightUI("AttractionInfoEntranceButton")
                        ),
                        new StepBuildBlock<Exit>(71,3,78, true).setDescription(I18N.GetString("And since guests also need to leave the ride we'll also have to place an exit.")).setPreconditions(
                            new PreconditionRotateCamera(-153),
                            new PreconditionHighlightUI("AttractionInfoExitButton")
                        ),
                        new StepBuildBlockArea<Queue>().addArea(67,75,67,78,3).addArea(68,78,69,78,3).setDescription(I18N.GetString("We could have put the entrance right next to the path but it's better to give guests some space where they can wait for their turn on the ride, so let's add a queue line.\n\n" +
                                                                    "Open the path builder window from the bottom menu bar, then select the queue path type and put a queue path in the highlighted area.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonPaths"),
                            new PreconditionHighlightUI("PathBuilderQueue")
                        ),
                        new StepText().setDescription(I18N.GetString("Finally, the ride needs to be opened.\nClose the path builder, then click on the Carousel to open its info window.\nNow click the green open button at the bottom of the window and guests can start queueing!")).setPreconditions(
                            new PreconditionHighlightUI("AttractionInfoOpenButton")
                        ),
                        new StepText().setDescription(I18N.GetString("By the way, in most scenarios you will start with a very small amount of rides and will have to research new ones.\n" +
                                                                    "The research menu can be found in the left menu bar.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonResearch")
                        )
                    ),
                new TutorialSequence(
                    I18N.GetString("Finances"),
                    new StepText().setDescription(I18N.GetString("Sooner or later your park will have to make money or it will have to close.\n" +
                                                                "You can either charge guests for using your rides or charge a fee at the park entrance simply for entering the park. You can also do both at once, but if you charge for your rides most people will probably not be willing to pay a very high park entrance fee.\n" +
                                                                "And then there's also the shops, which are an important source of income as well!")),
                        new StepText()
                            .setDescription(I18N.GetString("Let's use this coaster over here as an example for how to adjust prices. Simply click on the ride and the input field for the price will be right there.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(110,3,94)),
                            new PreconditionHighlightUI("AttractionInfoEntranceFeeInput")
                        ),
                        new StepText().setDescription(I18N.GetString("But how much can you charge? Generally, the more exciting a ride the more guests will be willing to pay, but you should listen to your guests opinions to really find out.\n" +
                                                                    "You can find all of the most recent thoughts your guests had about this ride on the Opinions tab.")).setPreconditions(
                            new PreconditionHighlightUI("AttractionInfoOpinionsTab")
                        ),
                        new StepText().setDescription(I18N.GetString("To get the full picture of how well your park is doing, let's take a peek at the finance window in the left menu bar.\n" +
                                                                    "Here you get the full summary of where you are making or losing money and how the values change each month.\n" +
                                                                    "The most important row is Operating, which is the sum of all money you're making and spending simply from running the park, so this does not include sporadic costs like purchases of new rides for example. As long as this number is positive you will be fine! In a new park you won't make much money yet so that will be a negative number, and you will have to work towards changing this.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonFinances"),
                            new PreconditionHighlightUI("FinanceColumnOperating")
                        ),
                        new StepText().setDescription(I18N.GetString("In case you do run out of money you can get loans from the Loans tab. Just remember that this is not free money! There will be a monthly fee that you'll have to pay as long as the loan isn't paid back, so be careful to invest this loan money into the right rides that excite your guests and bring a bigger audience to your park...")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonFinances"),
                            new PreconditionHighlightUI("FinanceWindowLoanTab")
                        )
                    ),
                new TutorialSequence(
                    I18N.GetString("Shops"),
                    new StepText().setDescription(I18N.GetString("Your guests will get hungry and thirsty eventually, so let's take a look at how to build and operate a food stall.")),
                        new StepBuildBlock<ProductShop>(94,3,48).setDescription(I18N.GetString("Select a shop from the shop menu and place it in the highlighted area.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonShops")
                        ),
                        new StepText().setDescription(I18N.GetString("See that symbol above the shop?\nIt means that this shop is out of stock...")),
                        new StepHireEmployee<Handyman>().setContinueAutomatically(false).setDescription(I18N.GetString("This over here is your parks delivery center where all shop products arrive.\n" +
                                                                    "A Hauler will have to pick up these crates and deliver them to the shops.\n\n" +
                                                                    "Right now your park has no Haulers so open the Staff Management window, then select the Hauler tab and hire at least one.\n" +
                                                                    "Place him somewhere on a path and he will eventually go and deliver these crates.")).setPreconditions(
                            new PreconditionRotateCamera(210),
                            new PreconditionPanCamera(new Vector3(108, 3, 45)),
                            new PreconditionHighlightUI("MenuButtonStaffManagement"),
                            new PreconditionHighlightUI("StaffManagementHaulers"),
                            new PreconditionHighlightUI("StaffManagementHaulersHireButton")
                        ),
                        new StepText().setDescription(I18N.GetString("Right now the Hauler has to walk quite a way to get to the shop... this will take a while!\nGuests will also not be too thrilled to see these big crates being carried around.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(98, 3, 54)),
                            new PreconditionZoomCamera(1),
                            new PreconditionLimitBuildArea(108, 45, 108, 48),
                            new PreconditionLimitBuildArea(107, 48, 105, 48),
                            new PreconditionLimitBuildArea(105, 49, 105, 54),
                            new PreconditionLimitBuildArea(104, 54, 102, 54),
                            new PreconditionLimitBuildArea(102, 55, 102, 60),
                            new PreconditionLimitBuildArea(101, 60, 98, 60),
                            new PreconditionLimitBuildArea(98, 61, 98, 62),
                            new PreconditionLimitBuildArea(97, 62, 91, 62),
                            new PreconditionLimitBuildArea(91, 61, 91, 49),
                            new PreconditionLimitBuildArea(92, 49, 93, 49),
                            new PreconditionLimitBuildArea(93, 48)
                            ),
                        new StepBuildBlockArea<EmployeePath>().addArea(95,48,99,48,3).setDescription(I18N.GetString("Shops can be stocked from the back, so let's build a shortcut for the Hauler to finish his work more quickly and without annoying our guests!\nOpen the path builder window and select the employee path type. Guests will not use these employee paths, and employees will use them whenever possible to fulfill their tasks.\n\nBuild an employee path to the back of the shop.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(97,3,48)),
                            new PreconditionZoomCamera(0.3f),
                            new PreconditionHighlightUI("MenuButtonPaths"),
                            new PreconditionHighlightUI("PathBuilderEmployeePath")
                        ).setContinueAutomatically(false),
                        new StepText().setDescription(I18N.GetString("Well done!\nMost food creates some trash. We should put up some trash bins next or this park will turn into a dump!\n\nOpen the Decorations window, select the Path Attachments tab, and place some trash bins in the highlighted area.")).setConditions(
                            new ConditionHasPathAttachment<TrashBin>(90,3,57),
                            new ConditionHasPathAttachment<TrashBin>(91,3,57)
                        ).setPreconditions(
                            new PreconditionPanCamera(new Vector3(91,3,57)),
                            new PreconditionLimitBuildArea(90,57,91,57),
                            new PreconditionHighlightUI("MenuButtonDeco"),
                            new PreconditionHighlightUI("DecoBuilderPathAttachments")
                        ).setContinueAutomatically(true),
                        new StepHireEmployee<Janitor>().setDescription(I18N.GetString("The trash bins will have to be emptied eventually, so you should also get some Janitors from the Staff Management window.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonStaffManagement"),
                            new PreconditionHighlightUI("StaffManagementJanitors"),
                            new PreconditionHighlightUI("StaffManagementJanitorsHireButton")
                        ),
                        new StepText().setDescription(I18N.GetString("Great!\nStocking shops has a cost and the shopkeepers want to be paid each month as well, so we'll leave it at this while our park is still small.\nThis should take care of our guests needs for now, and once we make a steady profit and more guests come to the park we can always expand further!"))
                    ),
                new TutorialSequence(
                    I18N.GetString("Behind the scenes"),
                    new StepText().setDescription(I18N.GetString("As your park grows it will become more difficult to supply shops that are far away from the deliveries building, such as the ones over here.\n" +
                                                                "You could for example build a network of underground employee paths leading here, but transporting all these crates by foot will still be slow.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103))
                        ),
                        new StepBuildUtilityBuilding<Depot>().setDescription(I18N.GetString("Another option is using the transport system, which is a fast (but expensive!) way to get the crates to any location in the park.\n\n" +
                                                    "Let's place a Depot in the highlighted area.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103)),
                            new PreconditionLimitBuildArea(61, 102, 61, 103),
                            new PreconditionHighlightUI("MenuButtonUtilities")
                            ),
                        new StepBuildBlockArea<TransportSystem>().addArea(61,102,61,49,2).addArea(62,49,104,49,2).setDescription(I18N.GetString("Next, we'll have to connect the underground connectors of the Depot and the Deliveries building using tubes.")).setPreconditions(
                            new PreconditionHighlightUI("MenuButtonUtilities"),
                            new PreconditionHighlightUI("UtilityTransportTubes")
                        ),
                        new StepConnectDepotToShops(63,3,102,63,3,103).setDescription(I18N.GetString("And finally, we need to tell the Depot which crates it should receive.\n" +
                                                                                                     "Close the tube builder, then click on the Depot and add the two shops to it.")).setPreconditions(
                            new PreconditionHighlightUI("DepotInfoAddButton")
                            ),
                        new StepText().setDescription(I18N.GetString("Well done!\nYour Haulers can pick up the crates for these shops at this Depot now instead of having to walk all the way over to the Deliveries building.\n" +
                                                          "Now, there's just one small problem...")
                            ),
                        new StepText().setDescription(I18N.GetString("Guests enjoy being fully immersed in your park. They don't want to see how it operates behind the scenes.\n" +
                                                          "Whenever they get a direct view of park utility buildings this breaks their immersion.\n" +
                                                          "Let's check the decoration visualization view to get a better idea for what doesn't look so nice to your guests.")
                            ),
                        new StepEnableVisualization<DecorationStatVisualizer>().setContinueAutomatically(false).setDescription(I18N.GetString("Open the Visualizations window from the left menu bar and turn on the decoration view.\n" +
                                                                    "You can now see in green the good looking parts of the park, and in red the parts that guests don't like.\n" +
                                                                    "The area around the Depot is deep red because guests have a direct view of it!")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103)),
                            new PreconditionHighlightUI("MenuButtonVisualizations"),
                            new PreconditionHighlightUI("VisualizersDecoration")
                            ),
                        new StepText().setDescription(I18N.GetString("To improve this, the Depot should be hidden.\n" +
                                                          "For example, you could raise the terrain a bit...")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103))
                            ),
                        new StepRaiseTerrain().setDescription(I18N.GetString("See how this improved the ratings?\nYou could also place some fences...")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103))
                            ),
                        new StepPlaceFences().setDescription(I18N.GetString("Or plant some trees...")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(61,3,103))
                            ),
                        new StepPlaceTrees().setDescription(I18N.GetString("Or you could block the view using hedges, or maybe rocks.\n" +
                                                          "Or you could get really involved and construct an entire custom building around the Depot!\n" +
                                                          "There are many ways of doing this."))
                    ),
                new TutorialSequence(
                    I18N.GetString("Building coasters"),
                        new StepText().setDescription(I18N.GetString("A good coaster will attract many new guests to our park, so let's learn how to build one!")),
                        new StepBuildCoaster(54, 3, 97).setDescription(I18N.GetString("Here's the initial station piece for the Junior Coaster that we will build.\n\n" +
                                                    "Simply right-click on this piece to start editing the track.")).setPreconditions(
                            new PreconditionPanCamera(new Vector3(54, 3, 97))
                            ),

                        new StepBuildTrackSegment(true).allowBuildStation().setDescription(TextTrackStepBuildStation).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderStation")
                            ),
                        new StepBuildTrackSegment(true).allowBuildStation().setDescription(TextTrackStepBuildStation).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderStation")
                            ),
                        new StepBuildTrackSegment(true).allowBuildStation().setDescription(TextTrackStepBuildStation).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderStation")
                            ),
                        new StepBuildTrackSegment(true).allowBuildStation().setDescription(TextTrackStepBuildStation).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderStation")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequiredDeltaHeight(0.5f).allowBuildLifts().setDescription(TextTrackStepBuildLift).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().allowBuildLifts().setDescription(TextTrackStepBuildLift).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().allowBuildLifts().setDescription(TextTrackStepBuildLift).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().allowBuildLifts().setDescription(TextTrackStepBuildLift).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().allowBuildLifts().setDescription(TextTrackStepBuildLift).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequiredDeltaHeight(0).allowBuildLifts().setDescription(I18N.GetString("Now we go back to a flat part.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeFlat"),
                            new PreconditionHighlightUI("TrackBuilderLift")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequiredDeltaHeight(-0.5f).setDescription(TextTrackStepBuildFirstDrop).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfDown")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().setDescription(TextTrackStepBuildFirstDrop).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfDown")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().setDescription(TextTrackStepBuildFirstDrop).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfDown")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequireStraight().setDescription(TextTrackStepBuildFirstDrop).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfDown")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(2).allowSlope().setRequiredDeltaHeight(0).setDescription(I18N.GetString("Now we go back to a flat part again. The train has already picked up some speed at this point, so a quick transition might feel a bit rough. We can increase the length of track segments and use this to create a smoother transition by using the segment size buttons.\n\nSet the segment size to 2 and build a transition back to flat segments.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeFlat"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),

                        new StepBuildTrackSegment(true).setRequiredLeftCurve().allowBank().setDescription(I18N.GetString("Going straight all the time is a bit boring... let's build a curve!\nFlat curves at high speeds can also feel quite uncomfortable, so you might want to bank the track a bit using the banking wheel.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderCurveLeft90"),
                            new PreconditionHighlightUI("TrackBuilderBanking")
                            ),
                        new StepBuildTrackSegment(true).setRequiredLeftCurve().setDescription(I18N.GetString("And let's build another curve.\n\nBy the way, there are some helpful visualization modes here that you might want to check out. They help with figuring out which parts of the ride feel fun or uncomfortable - lateral G-forces press passengers to the sides of the car and are usually not very fun. They can be turned into vertical G-forces by banking the track, which press the passenger into or out of the seat and are much more tolerable. Longitudinal G-forces are generated when accelerating or decelerating the train.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderCurveLeft90"),
                            new PreconditionHighlightUI("TrackBuilderVisualizations")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(3).allowSlope().setRequiredDeltaHeight(0.5f).setDescription(I18N.GetString("Driving over hills with some speed pushes the passengers out of their seat. This is called air time and is pretty fun!\n\nSet the segment size to 3 and build an upwards slope.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfUp"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).allowSlope().setRequiredDeltaHeight(-0.5f).setDescription(I18N.GetString("The train loses speed over time. It is usually a good idea to make your hills a bit smaller than the previous one, otherwise the train might not make it!\n\nBuild a downward slope.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeHalfDown")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(2).allowSlope().setRequiredDeltaHeight(-0.25f).setDescription(I18N.GetString("You surely have noticed by now that there are a few differently steep slope options available. You can mix these pretty much however you want.\n\nSet the segment size to 2 and build a shallow slope.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeQuarterDown"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(2).allowSlope().setRequiredDeltaHeight(0).setDescription(I18N.GetString("Let's start thinking about bringing the track back to the station. This will be a fairly short coaster, but it's only the tutorial after all!\nIt's usually a good idea to first bring the track back to the same height as the station, as this will make lining up everything much easier in the end.\nIf you check the end of the station there's a small marker there saying \"3\". To properly connect, we need to bring the track back to this height. This can seem a bit tricky sometimes, especially when you're just barely off like we are now. But by using the shallow slope and playing around with the segment size a bit it's always possible to get it back to the right height.\n\nSet the segment size to 2 and build a flat segment.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeFlat"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(5).allowSlope().setRequireStraight().setDescription(I18N.GetString("Set the segment size to 5 and build a flat segment.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSlopeFlat"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(3).setRequireBrake().setDescription(I18N.GetString("The train is still quite fast, and we need to take a few more turns to get back to the station. We could build some banked curves again, but since we don't need that much speed anymore we can also brake the train and drive around the curves slowly.\n" +
                                                    "The longer a brake segment is, the more smoothly it will slow the train down.\n\n" +
                                                    "Set the segment size to 3 and build a brake.\n" +
                                                    "Notice that you can also change the brake speed in the bottom right of the track builder window when you have the brake option selected.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderBrake"),
                            new PreconditionHighlightUI("TrackBuilderSize"),
                            new PreconditionHighlightUI("TrackBuilderBrakeSettings")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(2).setRequiredLeftCurve().setDescription(I18N.GetString("Set the segment size to 2 and build a curve.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderCurveLeft90"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).setRequiredSize(1).setRequiredLeftCurve().setDescription(I18N.GetString("Set the segment size to 1 and build a curve.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderCurveLeft90"),
                            new PreconditionHighlightUI("TrackBuilderSize")
                            ),
                        new StepBuildTrackSegment(true).allowBuildSpecial().setDescription(I18N.GetString("Whoops, we are misaligned by a tile. We could go back a step and increase the size of the curve, but sometimes this is not possible. Another option is building an S-bend, which you can find on the right of the track builder window.\n\nBuild an S-bend to finish the track.")).setPreconditions(
                            new PreconditionHighlightUI("TrackBuilderSpecial")
                            ),
                        new StepText().setDescription(I18N.GetString("Great!\nThis may be a fairly short and simple coaster, but now you know everything you need to tackle something more complex!"))
                    )
            };

            // Forces the initial list-mode layout whatever the serialized active state of the
            // panels is. This matches activeSequence being null at start.
            tutorialList.gameObject.SetActive(true);
            // Hides the step panel until startSequence shows it.
            tutorialSteps.gameObject.SetActive(false);

            // The template itself becomes button 0, so only the remaining sequences need clones.
            lessonButtons.Add(lessonButton);
            // Runs Length - 1 times. With the seven sequences above, it makes six clones, and
            // together with the template that gives exactly one button per sequence.
            for (var i = 0; i < tutorialSequences.Length - 1; i++)
            {
                // Each clone copies the template, including its child text component, which the
                // next loop overwrites.
                var newButton = Instantiate(lessonButton);
                // Puts the clone under the same parent as the template, so it appears in the same
                // list container after the earlier buttons.
                newButton.transform.SetParent(lessonButton.transform.parent);
                // Buttons are appended in creation order, which keeps index i of lessonButtons
                // lined up with index i of tutorialSequences.
                lessonButtons.Add(newButton);
            }

            // Labels and wires every button. It needs the list from the previous loop to be
            // exactly as long as tutorialSequences, or lessonButtons[i] would go out of range.
            for (var i = 0; i < tutorialSequences.Length; i++)
            {
                // Button i belongs to sequence i. For example, i = 2 takes the third button and
                // labels it with the third sequence's name.
                var button = lessonButtons[i];
                // A fresh copy per iteration. The C# for-loop variable i is one shared variable,
                // so a lambda capturing i would read its final value, 7, and startTutorial(7)
                // would index past both arrays.
                var sequenceIndex = i;
                
                // Uses the first TextMeshProUGUI found under the button as its label and sets it
                // to the sequence name, which was already localized in Awake.
                button.GetComponentInChildren<TextMeshProUGUI>().text = tutorialSequences[i].name;
                // Adds a listener on top of any the template already had. Clones made by
                // Instantiate carry over persistent inspector listeners but not runtime ones, so
                // each button gets exactly one listener from this loop.
                button.onClick.AddListener(() =>
                {
                    // Goes through startTutorial rather than startSequence, so the clicked button
                    // is disabled as the sequence begins.
                    startTutorial(sequenceIndex);
                });
            }
        }

        /// <summary>
        /// Drives step progress by polling: each frame it asks the active step whether it is
        /// finished and updates either the sequence or the next-step button.
        /// </summary>
        void Update()
        {
            // In list mode there is no step to poll and the next-step button has already been
            // hidden by goToNextStep.
            if (activeSequence == null)
                return;

            // Captured once, so every check below in this frame uses this step even if
            // goToNextStep advances the sequence.
            var step = activeSequence.getActiveStep();
            // Evaluated once per frame and reused for both the auto-advance check and the button's
            // interactable state.
            var finished = step.isFinished();

            // Automatic steps advance on the first frame they report finished. Manual steps never
            // advance here and wait for the button instead.
            if (finished && step.canContinueAutomatically())
                goToNextStep();

            // Uses the step captured at the top of the frame, so on a frame where the sequence
            // advanced the button reflects the previous step until the next Update. If that
            // advance ended the sequence, this writes false, because the step was automatic, and
            // the button stays hidden.
            goToNextStepButton.gameObject.SetActive(!step.canContinueAutomatically());
            // For a manual step, the button stays visible but greyed out until isFinished returns
            // true. For example, the deco-destroy step shows a disabled button until the object is
            // removed.
            goToNextStepButton.interactable = finished;
        }

        /// <summary>
        /// Runs base teardown first, then clears the static state tied to the tutorial.
        /// </summary>
        protected override void OnDestroy()
        {
            // Lets the base window class do its own cleanup before this class touches shared
            // state.
            base.OnDestroy();
            // segmentValidator is a static on TrackBuilder, so it belongs to no window instance.
            // Setting it to null here ensures that nothing assigned to it during the tutorial
            // stays in place after this window is destroyed.
            TrackBuilder.segmentValidator = null;
        }

        /// <summary>
        /// Switches the window from list mode to step mode and enters the given sequence. Step text
        /// is written only by goToNextStep, so the immediate call at the end is what fills
        /// tutorialText for the sequence's current step.
        /// </summary>
        private void startSequence(TutorialSequence sequence)
        {
            // Hides the list so no other lesson can be started while this sequence runs.
            tutorialList.gameObject.SetActive(false);
            // Shows the step panel before the text is filled in, within the same call, so the
            // player never sees it empty for a frame.
            tutorialSteps.gameObject.SetActive(true);
            
            // Must be set before goToNextStep, which reads activeSequence straight away and would
            // otherwise throw on null.
            activeSequence = sequence;
            // Advances the freshly set sequence and displays the step it lands on. If the sequence
            // refuses to advance, the window drops straight back to list mode.
            goToNextStep();
        }

        /// <summary>
        /// Called automatically from Update for automatic steps and in response to the next-step
        /// button for manual ones. It requires a non-null activeSequence.
        /// </summary>
        public void goToNextStep()
        {
            // The sequence owns the step index. A false result is taken to mean there is no
            // further step, and the window treats that as the end of the lesson.
            var success = activeSequence.goToNextStep();

            // End of sequence: restore list mode and stop polling.
            if (!success)
            {
                // Clearing this makes Update return early from the next frame on.
                activeSequence = null;
                // Hidden explicitly because Update stops touching the button once activeSequence
                // is null.
                goToNextStepButton.gameObject.SetActive(false);
                // Shows the list again. The button for the finished lesson stays non-interactable,
                // since nothing in this class sets it back.
                tutorialList.gameObject.SetActive(true);
                // Hides the step panel, mirroring the initial layout set in Awake.
                tutorialSteps.gameObject.SetActive(false);
                return;
            }

            // After a successful advance, getActiveStep returns the new step. Its description
            // passes through TextUtility.replaceKeyTokens so that tokens like [[CameraZoomIn]] are
            // resolved at display time rather than when the string was built in Awake.
            tutorialText.text = TextUtility.replaceKeyTokens(activeSequence.getActiveStep().description);
        }

        /// <summary>
        /// Asks for confirmation before leaving. Quitting happens only if the bubble's callback
        /// runs.
        /// </summary>
        public void onQuit()
        {
            // The bubble is anchored to the quit button's RectTransform. The lambda is passed as
            // the action to run on confirmation and is not invoked here.
            ConfirmationBubble.launch(quitButton.transform as RectTransform, () =>
            {
                // Leaves the tutorial for the campaign map through the shared GameController
                // instance.
                GameController.Instance.quitToCampaignMap();
            });
        }

        /// <summary>
        /// Entry point for the lesson buttons. index must be a valid position in both lessonButtons
        /// and tutorialSequences, which Awake sized to match.
        /// </summary>
        public void startTutorial(int index)
        {
            // Disables the clicked lesson's button. Nothing in this class re-enables it, so each
            // lesson can be started once for as long as this window exists.
            lessonButtons[index].interactable = false;
            // Hands the matching sequence to startSequence, which switches panels and shows the
            // sequence's step.
            startSequence(tutorialSequences[index]);
        }
    }

}
