using System.ComponentModel;

namespace RalveZo.Glyph.Model.Logger
{
    public enum AppAction
    {
        [Description("Task Was Added")]
        TaskCreated,

        [Description("Task Was Duplicated")]
        TaskDuplicated,

        [Description("Task Duplication Failed")]
        TaskDuplicateFailed,

        [Description("Task Was Removed")]
        TaskDelete,

        [Description("Task Deletion Failed")]
        TaskDeleteFailed,

        [Description("Tasks Were Imported")]
        TaskImport,

        [Description("Tasks Were Exported")]
        TaskExport,

        [Description("Bundle Was Created")]
        BundleCreated,

        [Description("Bundle Was Duplicated")]
        BundleDuplicated,

        [Description("Task Was Added to Bundle")]
        TaskAddInsideBundle,

        [Description("Task Was Removed from Bundle")]
        TaskRemovedFromBundle,

        [Description("Task Was Duplicated Inside Bundle")]
        TaskDuplicatedInsideBundle,

        [Description("Bundle Was Removed")]
        BundleDelete,

        [Description("Export File Path Added")]
        AddExportFilePath,

        [Description("Export File Path Set")]
        SetExportFilePath,

        [Description("Task Inventory Control Failed")]
        ItemInventoryCreation,

        [Description("Filters Loading")]
        FiltersLoading,

        [Description("List Filter Added")]
        ListFilterAdded,

        [Description("List Filter Deleted")]
        ListFilterDeleted,

        [Description("Filter Evaluator Running")]
        FilterEvaluator,

        [Description("Element Selection List Created")]
        SelectableList,

        [Description("Sheet Schema Box Updated")]
        UpdateSheetSchemaBox,

        [Description("Main Window Closed")]
        MainWindowClose,

        [Description("Sheet Imported")]
        SheetImport,

        [Description("Live Sync Running")]
        LiveSyncing,

        [Description("Element Selection Changed")]
        SelectionChanged,

        [Description("Sheet Packing Settings Updated")]
        SheetPackingSettings,

        [Description("Bundles/Tasks Loading")]
        LoadingItems,

        [Description("Category Added to Task")]
        AddCategory,

        [Description("Element Selection")]
        ElementSelection,

        [Description("All Elements Selected")]
        SelectAllElements,

        [Description("All Elements Deselected")]
        DeSelectAllElements,

        [Description("Sheet Pack Editor Loaded")]
        SheetPackEditorLoaded,

        [Description("Sheet Pack Layout Added")]
        SheetPackLayoutAdded,

        [Description("Sheet Pack Layout Edited")]
        SheetPackLayoutEdited,

        [Description("Sheet Pack Zone Setting Item Added")]
        SheetPackZoneSettingItemAdded,

        [Description("Sheet Pack Zone Setting Item Deleted")]
        SheetPackZoneSettingItemDeleted,

        [Description("New Installer Downloaded")]
        NewInstallerDownloaded,

        [Description("Parameter Setter Loading")]
        ParameterSetterLoad,

        [Description("Naming Parameter Added")]
        AddingNamingParameter,

        [Description("Naming Parameter Deleted")]
        DeletingNamingParameter,

        [Description("View Removed from Sheet Group")]
        RemoveViewFromSheetGroup,

        [Description("View Added to Sheet Group")]
        AddedViewFromSheetGroup,

        [Description("View Selection Changed in Sheet Group")]
        ViewSelectionChangedInSheetGroup,

    }

    public enum ElementAction
    {
        [Description("Name Changed")]
        NameChanged,

        [Description("Crop Box Set")]
        SetCropBox,

        [Description("Parameter Set")]
        SetParameter,

        [Description("View Rotated")]
        RotateView,

        [Description("Filter Evaluator Running")]
        FilterEvaluator,

        [Description("Error")]
        Error,

        [Description("Plan View Created")]
        CreatePlanView,

        [Description("RCP View Created")]
        CreateRCPView,

        [Description("Elevation View Created")]
        CreateElevationView,

        [Description("Section View Created")]
        CreateSectionView,

        [Description("3D View Created")]
        Create3DView,

        [Description("View Template Applied")]
        ViewTemplateApplied,

        [Description("Scope Box Parameter Updated")]
        UpdateScopeBoxParameter,

        [Description("Schedule Filter Set")]
        SetScheduleFilter,

        [Description("Schedule Created")]
        ScheduleCreated,

        [Description("Views Sorted")]
        SortingViews,

        [Description("Sheet Created")]
        CreateSheet,

        [Description("Sheet Number Changed")]
        SheetNumberChanged,

        [Description("Dimensions Created")]
        DimensionsCreated,

        [Description("Dimension Type Changed")]
        DimensionsTypesChanged,

        [Description("Family Reference Set")]
        FamilyReference,

        [Description("Elements Being Dimensioned")]
        ElementsBeingDimensioned,

        [Description("Tie Condition Applied")]
        DimensionTieCondition,

        [Description("Category Supported")]
        CategorySupported,

        [Description("Overall Building Dimensions")]
        OverallBuildingDimensions,

        [Description("Wall References Revised (Red Circles)")]
        ReviseWallReferences,

        [Description("By Line Dimensions Created")]
        ByLineDimensions,

        [Description("Walls and Family Instances Placed")]
        WallPlaced,

        [Description("Legend Dimensions Created")]
        LegendDimensions,

        [Description("Phase Changed")]
        ChangedPhase,

        [Description("Tags Created")]
        TagsCreated,

        [Description("Tags Collision Detected")]
        TagsCollision,

        [Description("View Placed")]
        PlacedView,

        [Description("View Placed with Overlap")]
        PlacedViewWithOverlap,

        [Description("Linked Support Added")]
        LinkedSupport,

        [Description("Empty")]
        Empty,

        [Description("Assembly View")]
        AssemblyView

    }

    public enum Status
    {
        [Description("Success")]
        Success,

        [Description("Success - See Notes")]
        SuccessSeeNotes,

        [Description("Partially Completed")]
        PartiallyCompleted,

        [Description("Failed")]
        Failed

    }


}
