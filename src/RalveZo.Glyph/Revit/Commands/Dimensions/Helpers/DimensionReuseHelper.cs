using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Elements;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
	/// <summary>
	/// Helper class to determine and handle existing dimension reuse/extension logic.
	/// Uses element-based intelligent dimension reuse instead of position-based matching.
	/// </summary>
	public static class DimensionReuseHelper
	{
		#region Public Methods

		/// <summary>
		/// Tries to find and reuse/extend an existing dimension with intelligent element-based analysis.
		/// </summary>
		/// <param name="doc">The document containing the dimension.</param>
		/// <param name="view">The current view.</param>
		/// <param name="dimRefinery">The dimension refinery containing the dimension info.</param>
		/// <param name="dimensionCategorySetting">The dimension category setting to match.</param>
		/// <param name="dimensionsInView">List of existing dimensions in the view.</param>
		/// <returns>A tuple containing the reused dimension, whether it was modified, and a flag that is set when a pinned dimension was found or an existing dimension already covers all elements.</returns>
		public static (Dimension dimension, bool wasModified, bool wasSkipped) TryReuseExistingDimension(Document doc, View view,
			DimensionRefinery dimRefinery, DimensionCategorySetting dimensionCategorySetting,
			List<Dimension> dimensionsInView)
		{
			try
			{
				//Grid category with overall extents reuses an existing overall Grid dimension
				if (dimensionCategorySetting.CategoryId == (int)BuiltInCategory.OST_Grids && dimRefinery?.Settings != null &&
				    dimRefinery.Settings.DimensionOption == DimensionOption.OverallExtents)
				{
					//Search for ANY existing Grid dimension, regardless of element proximity
					return TryReuseOverallGridDimension(doc, view, dimRefinery, dimensionsInView);
				}

				//Find existing dimensions with compatible element sets
				List<Dimension> existingDimensions = FindExistingDimensionsForElements(view, dimRefinery, dimensionsInView);

				//Try to find the best compatible dimension to modify
				Dimension compatibleDimension = FindBestCompatibleDimensionForElements(view, existingDimensions, dimRefinery);

				if (compatibleDimension != null)
				{
					//Get actual element IDs from both dimensions for comparison
					HashSet<string> newElementIds = ExtractElementIdsFromDimRefinery(view, dimRefinery);
					HashSet<string> existingElementIds = ExtractElementIdsFromDimension(compatibleDimension);

					//Check if we can reuse the existing dimension without modification
					if (newElementIds.IsSubsetOf(existingElementIds))
					{
						return (compatibleDimension, false, true);
					}
					else if (compatibleDimension.Pinned)
					{
						//Log that the pinned dimension could not be modified
						GlyphLogger.Log(new TaskLog
						{
							ElementId = view?.Id?.ToString() ?? "Unknown",
							ElementName = view?.Title ?? "Unknown View",
							ElementAction = ElementAction.Dimension,
							Status = Status.Error,
							Notes = "Glyph tried to modify an existing dimension, but it was pinned."
						});
						return (compatibleDimension, false, true);
					}
					else
					{
						//Try to modify the existing dimension to accommodate new elements
						Dimension modifiedDimension = ModifyExistingDimensionWithElements(doc, compatibleDimension, dimRefinery);

						if (modifiedDimension != null)
						{
							return (modifiedDimension, true, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				GlyphLogger.Log(new TaskLog
				{
					ElementId = view?.Id?.ToString() ?? "Unknown",
					ElementName = "Dimension Reuse Helper",
					ElementAction = ElementAction.Dimension,
					Status = Status.Error,
					Notes = $"Failed to reuse existing dimension: {ex.Message}"
				});
			}

			//No compatible dimension found or reuse failed
			return (null, false, false);
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Finds existing dimensions that have significant overlap with the elements being dimensioned.
		/// </summary>
		/// <param name="view">The current view.</param>
		/// <param name="dimRefinery">The dimension refinery being processed.</param>
		/// <param name="dimensionsInView">List of existing dimensions in the view.</param>
		/// <returns>List of existing dimensions with significant element overlap.</returns>
		private static List<Dimension> FindExistingDimensionsForElements(View view, DimensionRefinery dimRefinery, List<Dimension> dimensionsInView)
		{
			List<Dimension> existingDimensions = new List<Dimension>();

			try
			{
				HashSet<string> newElementIds = ExtractElementIdsFromDimRefinery(view, dimRefinery);
				if (!newElementIds.Any())
				{
					//When new dimension has no elements, dimension merging is not needed
					//Return empty list to create new dimension without checking existing ones
					return existingDimensions;
				}

				foreach (Dimension existingDimension in dimensionsInView)
				{
					if (existingDimension == null || !existingDimension.IsValidObject || existingDimension.Curve is Arc)
						continue;

					HashSet<string> existingElementIds = ExtractElementIdsFromDimension(existingDimension);
					if (!existingElementIds.Any())
					{
						continue;//Skip existing dimensions with no elements
					}

					//Calculate element overlap and dimension compatibility
					if (DoElementSetsHaveSignificantOverlap(newElementIds, existingElementIds))
					{
						//Check if this is a curtain wall or section OVERALL dimension type
						if (dimRefinery.Settings != null &&
							(dimRefinery.Settings.DimensionOption == DimensionOption.OverallFarthest ||
							 dimRefinery.Settings.DimensionOption == DimensionOption.OverallAbove))
						{
							//For overall dimensions, check if existing dimension should be extended to include all children
							bool isCurtainWallOverall = dimRefinery.Settings.DimensionOption == DimensionOption.OverallFarthest;
							bool isSectionOverall = dimRefinery.Settings.DimensionOption == DimensionOption.OverallAbove;
							if (!IsOverallDimension(newElementIds, existingElementIds, isCurtainWallOverall, isSectionOverall))
							{
								continue;
							}
							//Allow merging for overall dimensions that should be extended
						}

						existingDimensions.Add(existingDimension);
					}
				}
			}
			catch (Exception ex)
			{
				GlyphLogger.Log(new TaskLog
				{
					ElementId = view?.Id?.ToString() ?? "Unknown",
					ElementName = view?.Title ?? "Unknown View",
					ElementAction = ElementAction.Dimension,
					Status = Status.Error,
					Notes = $"Error finding existing dimensions for element reuse: {ex.Message}"
				});
			}

			return existingDimensions;
		}

		/// <summary>
		/// Extracts unique element identifiers from the dimension refinery's elements being dimensioned.
		/// For edge, face, railing and special family instance references, uses ElementId PLUS reference number to enable multi-sided element dimensioning.
		/// For other model elements, uses ElementId only to enable merging into multiple nested structural elements.
		/// </summary>
		/// <param name="view">The current view containing the elements.</param>
		/// <param name="dimRefinery">The dimension refinery to analyze.</param>
		/// <returns>HashSet of unique element identifiers - format: "ElementId:DimensionSide" for referenced sides, "ElementId" for other model elements.</returns>
		public static HashSet<string> ExtractElementIdsFromDimRefinery(View view, DimensionRefinery dimRefinery)
		{
			HashSet<string> elementIds = new();

			try
			{
				if (dimRefinery?.ElementsBeingDimensioned != null)
				{
					foreach (DimElement dimElement in dimRefinery.ElementsBeingDimensioned)
					{
						//For elements with edge references (straight walls, etc.), extract the actual reference being used
						if (dimElement?.Edge != null)
						{
							Reference currentReference = ReferenceExtractorUtil.GetEdgeReference(dimElement);
							if (currentReference == null)
								continue;

							string stableHostRepresentation = currentReference.ConvertToStableRepresentation(view.Document);

							int refNumber = ExtractReferenceNumberFromStableRepresentation(stableHostRepresentation);
							if (refNumber != -1)
							{
								//Use the method that checks LinkedElementId before ElementId for linked elements
								int elementId = ExtractElementIdFromStableRepresentation(currentReference, stableHostRepresentation);
								string elementWithRefString = $"{elementId}:{refNumber}";
								elementIds.Add(elementWithRefString);
							}
						}
						else if (dimElement?.ModelElement?.Element is TopRail topRailElement)
						{
							ReferenceArray references = ArchitecturalReferenceExtractor.GetRailingReferences([dimElement]);
							//Collect the railing references
							foreach (Reference reference in references)
							{
								string stableRepresentation = reference.ConvertToStableRepresentation(view.Document);

								int refNumber = ExtractReferenceNumberFromStableRepresentation(stableRepresentation);
								if (refNumber != -1)
								{
									elementIds.Add($"{topRailElement.Id.GetElementIdInteger()}:{refNumber}");
								}
							}
						}
						else if (dimElement?.Face != null && dimElement?.ModelElement?.Element != null)
						{
							//For elements with face references (furniture, generic model, curtain walls, etc.)
							elementIds.Add($"{dimElement.ModelElement.Element.Id.GetElementIdInteger()}:{dimElement?.Face.Id}");
						}
						else if (dimElement?.ModelElement?.Element != null)
						{
							//For structural elements or other elements without specific references
							switch (dimElement?.ModelElement?.Element)
							{
								case Mullion mullion:
									elementIds.Add($"{dimElement.ModelElement.Element.Id.GetElementIdInteger()}");
									break;
								case FamilyInstance framingInstance when framingInstance.Category?.Id?.GetElementIdInteger() == (int)BuiltInCategory.OST_StructuralFraming:
									elementIds.Add($"{dimElement.ModelElement.Element.Id.GetElementIdInteger()}");
									break;
								case FamilyInstance caseworkInstance when caseworkInstance.Category?.Id?.GetElementIdInteger() == EnumToIntConverter.CaseworkCategoryEnum &&
									dimRefinery.Line.Direction.IsParallel(XYZ.BasisZ):
									{
										//For casework category, get the top and/or bottom references instead
										ReferenceArray newCaseworkRef = ArchitecturalReferenceExtractor.GetBottomAndTopCaseworkReferences(view, dimRefinery.ElementsBeingDimensioned, false);
										HashSet<string> elementWithRefSet = new();
										foreach (Reference reference in newCaseworkRef)
										{
											string stableRepresentation = reference.ConvertToStableRepresentation(view.Document);
											int referenceNumber = ExtractReferenceNumberFromStableRepresentation(stableRepresentation);
											if (referenceNumber != -1)
											{
												//Each reference is credited to its own casework element
												elementWithRefSet.Add($"{ExtractElementIdFromStableRepresentation(reference, stableRepresentation)}:{referenceNumber}");
											}
										}
										elementIds.UnionWith(elementWithRefSet);
										break;
									}
								case FamilyInstance familyInstance:
									{
										// Special case for family instances with specific references
										// Get the specific reference type from the element family instance to ensure correct element IDs
										Reference specificReference = FamilyInstanceReferenceExtractor.GetSpecialFamilyReference(
											view,
											dimElement.ModelElement,
											familyInstance,
											dimElement.FamilyInstanceReferenceType,
											out _);

										int referenceNumber = ExtractReferenceNumberFromStableRepresentation(specificReference.ConvertToStableRepresentation(view.Document));
										if (referenceNumber != -1)
										{
											elementIds.Add($"{dimElement.ModelElement.Element.Id.GetElementIdInteger()}:{referenceNumber}");
										}
										break;
									}
								default:
									elementIds.Add($"{dimElement.ModelElement.Element.Id.GetElementIdInteger()}");
									break;
							}
						}
					}
				}
			}
			catch
			{
				//Silent error handling
			}

			return elementIds;
		}

		/// <summary>
		/// Extracts element IDs from an existing dimension's References array.
		/// For linked elements, uses ElementId PLUS dimension side to enable multi-sided linked element dimensioning.
		/// For host model elements, uses ElementId PLUS dimension side to enable multi-sided host element dimensioning.
		/// For other model elements, uses ElementId only to enable merging into multiple nested structural elements.
		/// </summary>
		/// <param name="dimension">The dimension to analyze.</param>
		/// <returns>HashSet of unique element identifiers - format: "ElementId:DimensionSide" for linked/host, "ElementId" for other model elements.</returns>
		public static HashSet<string> ExtractElementIdsFromDimension(Dimension dimension)
		{
			HashSet<string> elementIds = new();

			try
			{
				if (dimension?.References != null)
				{
					foreach (Reference reference in dimension.References)
					{
						string stableRepresentation = reference.ConvertToStableRepresentation(dimension.Document);

						bool isLink = stableRepresentation.Contains("RVTLINK");
						bool isInstance = stableRepresentation.Contains("INSTANCE");

						if (reference.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_LINEAR && reference?.ElementId != null && reference.ElementId != ElementId.InvalidElementId
							&& dimension.Document.GetElement(reference?.ElementId) is TopRail topRailElement)
						{
							int referenceNumber = ExtractReferenceNumberFromStableRepresentation(stableRepresentation);
							if (referenceNumber != -1)
							{
								elementIds.Add($"{topRailElement.Id.GetElementIdInteger()}:{referenceNumber}");
							}
						}
						else if (reference.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_LINEAR && reference?.ElementId != null && reference.ElementId != ElementId.InvalidElementId)
						{
							//For linear references, extract reference number from stable representation
							int referenceNumber = ExtractReferenceNumberFromStableRepresentation(stableRepresentation);
							if (referenceNumber != -1)
							{
								elementIds.Add($"{ExtractElementIdFromStableRepresentation(reference, stableRepresentation)}:{referenceNumber.ToString()}");
							}
						}
						else if (isInstance)
						{
							int currentElementId = ExtractElementIdFromStableRepresentation(reference, stableRepresentation);
							long tempElementId = currentElementId;

							Element e = dimension.Document.GetElement(new ElementId(tempElementId));
							if (!isLink && e is FamilyInstance familyInstance && familyInstance.Category.Id.GetElementIdInteger() == (int)BuiltInCategory.OST_StructuralFraming)
							{
								//For structural framing instances, use the element ID only
								elementIds.Add(currentElementId.ToString());
								continue;
							}

							//For family instances, extract reference number from stable representation
							int referenceNumber = ExtractReferenceNumberFromStableRepresentation(stableRepresentation);
							if (referenceNumber != -1)
							{
								elementIds.Add($"{ExtractElementIdFromStableRepresentation(reference, stableRepresentation)}:{referenceNumber.ToString()}");
							}
						}

						//For linked elements, use the element ID only
						else if (isLink)
						{
							elementIds.Add($"{ExtractElementIdFromStableRepresentation(reference, stableRepresentation)}");
						}

						else if (reference?.ElementId != null && reference.ElementId != ElementId.InvalidElementId)
						{
							elementIds.Add(reference.ElementId.GetElementIdInteger().ToString());
						}
					}
				}
			}
			catch
			{
				//Silent error handling
			}

			return elementIds;
		}

		/// <summary>
		/// Extracts the reference number from a Reference's stable representation.
		/// The position of the reference number depends on whether the reference is linked and/or an instance reference.
		/// </summary>
		/// <param name="stableRepresentation">The stable representation string.</param>
		/// <returns>The reference number, or -1 if not found.</returns>
		private static int ExtractReferenceNumberFromStableRepresentation(string stableRepresentation)
		{
			if (string.IsNullOrEmpty(stableRepresentation))
				return -1;

			bool isLink = stableRepresentation.Contains("RVTLINK");
			bool isInstance = stableRepresentation.Contains("INSTANCE");


			try
			{
				//Parse stable representation format: "ElementUniqueId:IndexIntoSomething:ReferenceType [:LinkInstance:LinkedElementUniqueId] [:ReferenceNumber]"
				string[] parts = stableRepresentation.Split(':');
				if (parts.Length >= 2)
				{
					//For linked family instances, the reference number is the last element
					if (isLink && isInstance && parts.Length == 8)
					{
						if (int.TryParse(parts[7], out int linkedRefNumber))
						{
							return linkedRefNumber;
						}
					}
					//For host family instances, the reference number is the fifth element
					else if (isInstance && parts.Length == 6)
					{
						if (int.TryParse(parts[4], out int hostRefNumber))
						{
							return hostRefNumber;
						}
					}
					//For linked elements, the reference number is the fifth element
					else if (isLink && parts.Length == 6)
					{
						if (int.TryParse(parts[4], out int linkRefNumber))
						{
							return linkRefNumber;
						}
					}
					else
					{
						//For regular elements, the reference number is typically the second element [1]
						if (int.TryParse(parts[1], out int regularRefNumber))
						{
							return regularRefNumber;
						}
					}
				}
			}
			catch
			{
				// Silent error handling
			}

			return -1;
		}

		/// <summary>
		/// Extracts the element ID from a Reference's stable representation, handling linked elements properly.
		/// This method is similar to GetReferenceLinkedElement but operates on stable representation strings.
		/// </summary>
		/// <param name="reference">The Reference object containing linked element information.</param>
		/// <param name="stableRepresentation">The stable representation string.</param>
		/// <returns>The element ID as an integer, or -1 if not found.</returns>
		private static int ExtractElementIdFromStableRepresentation(Reference reference, string stableRepresentation)
		{
			if (string.IsNullOrEmpty(stableRepresentation))
				return -1;
			bool isLink = stableRepresentation.Contains("RVTLINK");
			bool isInstance = stableRepresentation.Contains("INSTANCE");

			try
			{
				//Parse stable representation format to determine what part contains the element ID
				//Format: "ElementUniqueId:IndexIntoSomething:ReferenceType [:LinkInstance::LinkedElementUniqueId] [:ReferenceNumber]"
				string[] parts = stableRepresentation.Split(':');
				if (parts.Length >= 2)
				{
					//Handle linked family instances
					if (isLink && isInstance)
					{
						//For linked family instances, return the linked element ID
						return reference.LinkedElementId.GetElementIdInteger();
					}
					//Handle host family instances: [0]=ElementId, [1]=IndexIntoSomething, [2]=ReferenceType, [3]=ElementId, [4]=ReferenceNumber
					else if (isInstance && parts.Length == 6)
					{
						return reference.ElementId.GetElementIdInteger();

					}
					//Handle linked elements: [0]=LinkedElementUniqueId, [1]=IndexIntoSomething, [2]=ReferenceType, [3]=LinkedElementUniqueId, [4]=ReferenceNumber
					else if (isLink && parts.Length == 6)
					{
						if (int.TryParse(parts[3], out int linkedElementId))
						{
							return linkedElementId;
						}
					}
					//Handle host elements: [0]=ElementUniqueId, [1]=IndexIntoSomething, [2]=ReferenceType, [3]=ReferenceNumber
					else
					{
						//For host elements, use the direct ElementId field from the reference
						return reference.ElementId.GetElementIdInteger();
					}
				}
			}
			catch (Exception)
			{
				//Silent error handling
			}

			return -1;
		}

		/// <summary>
		/// Determines if two element sets have significant overlap and are compatible for dimension reuse.
		/// Uses strict overlap criteria to prevent dimensions from changing reference types (e.g., Left to Right).
		/// Handles both linked and host elements with proper element ID extraction.
		/// </summary>
		/// <param name="newElementIds">Element IDs for the new dimension.</param>
		/// <param name="existingElementIds">Element IDs from an existing dimension.</param>
		/// <returns>True if elements have significant overlap, suggesting they should share a dimension.</returns>
		public static bool DoElementSetsHaveSignificantOverlap(HashSet<string> newElementIds, HashSet<string> existingElementIds)
		{
			if (!newElementIds.Any() || !existingElementIds.Any())
				return false;


			try
			{
				//Calculate intersection and union
				HashSet<string> intersection = newElementIds.Intersect(existingElementIds).ToHashSet();
				HashSet<string> union = newElementIds.Union(existingElementIds).ToHashSet();

				//STRICT CRITERIA: For dimensions sharing the same reference type, we need very high overlap
				//This prevents dimensions from being modified when references would change (Left becoming Right)

				//Overlap ratio: intersection / union
				double overlapRatio = (double)intersection.Count / union.Count;

				//New elements coverage: how many of our new elements are covered by existing dimension
				double newElementsCoverage = newElementIds.Count > 0 ? (double)intersection.Count / newElementIds.Count : 0;

				//Existing elements coverage: how many of the existing dimension's elements we cover
				double existingElementsCoverage = existingElementIds.Count > 0 ? (double)intersection.Count / existingElementIds.Count : 0;

				//Extract base element IDs for additional compatibility checking
				HashSet<string> newBaseIds = ExtractBaseElementIds(newElementIds);
				HashSet<string> existingBaseIds = ExtractBaseElementIds(existingElementIds);
				double baseOverlapRatio = 0;
				if (newBaseIds.Any() && existingBaseIds.Any())
				{
					HashSet<string> commonBaseIds = newBaseIds.Intersect(existingBaseIds).ToHashSet();
					HashSet<string> allBaseIds = newBaseIds.Union(existingBaseIds).ToHashSet();
					if (commonBaseIds.Any())
					{
						baseOverlapRatio = (double)commonBaseIds.Count / allBaseIds.Count;
					}
				}

				// Define overlap thresholds - each criterion is sufficient for merging (OR logic)


				//Overlap meets any single requirement (any criterion is sufficient)
				return overlapRatio >= 0.5 || //At least 50% of combined elements overlap
						newElementsCoverage >= 0.7 || //At least 70% of new elements are covered
						existingElementsCoverage >= 0.7 || //At least 70% of existing elements are covered
						baseOverlapRatio >= 0.5; //At least 50% overlap when considering base IDs

			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Extracts base element IDs from a collection of element IDs.
		/// Handles both linked and host elements with dimension side information.
		/// For structured IDs ("ElementId:DimensionSide"), uses the ElementId part as base ID.
		/// For simple element IDs, uses the full element ID as the base ID.
		/// </summary>
		/// <param name="elementIds">Collection of element IDs to process.</param>
		/// <returns>Set of base element IDs.</returns>
		private static HashSet<string> ExtractBaseElementIds(HashSet<string> elementIds)
		{
			HashSet<string> baseIds = new();

			foreach (string elementId in elementIds)
			{
				if (string.IsNullOrEmpty(elementId))
					continue;

				//Check if this is a structured element ID (format: "ElementId:DimensionSide")
				if (elementId.Contains(":"))
				{
					string[] parts = elementId.Split(':');
					if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0]))
					{
						//Return the base element ID (ElementId part, without dimension side)
						baseIds.Add(parts[0]);
					}
				}
				else
				{
					//This is a simple element ID without dimension side - use it as base ID
					baseIds.Add(elementId);
				}
			}

			return baseIds;
		}

		/// <summary>
		/// Helper function to overload existing dimension which is picked for anchor point
		/// in smart merging and compatibility check against other existing dimensions for smart flip and smart merging.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="existingDimensions"></param>
		/// <param name="dimRefinery"></param>
		/// <returns></returns>
		private static Dimension FindBestCompatibleDimensionForElements(View view, List<Dimension> existingDimensions, DimensionRefinery dimRefinery)
		{
			if (!existingDimensions.Any() || dimRefinery?.ElementsBeingDimensioned == null)
				return null;

			HashSet<string> newElementIds = ExtractElementIdsFromDimRefinery(view, dimRefinery);
			if (!newElementIds.Any())
				return null;

			Dimension bestMatch = null;
			double bestCompatibilityScore = 0;

			foreach (Dimension existingDimension in existingDimensions)
			{
				try
				{
					//Check if dimension lines are compatible (same direction)
					if (!AreDimensionLinesCompatible(dimRefinery.Line, existingDimension.Curve as Line))
						continue;

					//Get element IDs from existing dimension
					HashSet<string> existingElementIds = ExtractElementIdsFromDimension(existingDimension);
					if (!existingElementIds.Any())
						continue;

					//Calculate compatibility score based on element ID overlap
					double compatibilityScore = CalculateElementSetCompatibilityScore(newElementIds, existingElementIds);

					//Keep the highest scoring dimension
					if (compatibilityScore > bestCompatibilityScore)
					{
						bestCompatibilityScore = compatibilityScore;
						bestMatch = existingDimension;
					}
				}
				catch
				{
					//Silent error handling
				}
			}

			//Reduced threshold to 0.4 to allow more aggressive merging of overlapping dimensions
			return bestCompatibilityScore >= 0.4 ? bestMatch : null;
		}

		/// <summary>
		/// Calculates a compatibility score between two element ID sets.
		/// </summary>
		/// <param name="newElementIds">Element IDs for the new dimension.</param>
		/// <param name="existingElementIds">Element IDs from an existing dimension.</param>
		/// <returns>Compatibility score between 0.0 and 1.0.</returns>
		public static double CalculateElementSetCompatibilityScore(HashSet<string> newElementIds, HashSet<string> existingElementIds)
		{
			if (!newElementIds.Any() || !existingElementIds.Any())
				return 0.0;

			try
			{
				//Extract base element IDs for compatibility checking
				HashSet<string> newBaseIds = ExtractBaseElementIds(newElementIds);
				HashSet<string> existingBaseIds = ExtractBaseElementIds(existingElementIds);

				//Base ID overlap (elements that are compatible regardless of dimension sides)
				HashSet<string> commonBaseIds = newBaseIds.Intersect(existingBaseIds).ToHashSet();
				HashSet<string> allBaseIds = newBaseIds.Union(existingBaseIds).ToHashSet();

				//Dimensions without any shared base element are not compatible
				if (!commonBaseIds.Any())
					return 0.0;

				//Calculate base compatibility score from base ID overlap ratio
				double compatibilityScore = (double)commonBaseIds.Count / allBaseIds.Count;

				//Calculate intersection with precise element matching
				HashSet<string> intersection = newElementIds.Intersect(existingElementIds).ToHashSet();

				//Additional scoring factors for structured compatibility:

				//Factor 1: Count bonus for dimensions with more elements (more context for frame detection)
				double countBonus = 0.0;
				if (newElementIds.Count > existingElementIds.Count)
				{
					//New dimension has more elements - potentially better for frame detection
					double increaseRatio = (double)intersection.Count / existingElementIds.Count;
					if (increaseRatio > 0.8) // New dimension contains most of existing
					{
						countBonus = 0.2;
					}
				}

				// Factor 2: Stability bonus for preserving existing framework
				double stabilityBonus = 0.0;
				if (existingElementIds.Count > newElementIds.Count)
				{
					//Existing dimension has more comprehensive coverage - prefer preserving it
					double coverageRatio = (double)intersection.Count / newElementIds.Count;
					if (coverageRatio > 0.8) // New dimension is mostly covered by existing
					{
						stabilityBonus = 0.1;
					}
				}

				//Apply bonuses
				compatibilityScore = Math.Min(1.0, compatibilityScore + countBonus + stabilityBonus);

				return compatibilityScore;
			}
			catch
			{
				return 0.0;
			}
		}

		/// <summary>
		/// Checks if two dimension lines are compatible for reuse (same direction).
		/// </summary>
		/// <param name="newLine">The new dimension line.</param>
		/// <param name="existingLine">The existing dimension line.</param>
		/// <returns>True if the lines are compatible for dimension reuse.</returns>
		public static bool AreDimensionLinesCompatible(Line newLine, Line existingLine)
		{
			if (newLine == null || existingLine == null)
				return false;

			//Check if lines are parallel (same direction)
			if (!newLine.Direction.IsParallel(existingLine.Direction))
				return false;//Lines must be parallel to be compatible

			return true;
		}

		/// <summary>
		/// Attempts to modify an existing dimension to accommodate new elements.
		/// Uses intelligent reference combination to create complete frame dimensions when appropriate.
		/// </summary>
		/// <param name="doc">The document containing the dimension.</param>
		/// <param name="existingDimension">The existing dimension to modify.</param>
		/// <param name="dimRefinery">The dimension refinery with new element information.</param>
		/// <param name="combineReferences">Whether to combine references from old and new dimensions to create frame dimensions.</param>
		/// <returns>The modified dimension, or null if modification failed.</returns>
		private static Dimension ModifyExistingDimensionWithElements(Document doc, Dimension existingDimension,
			DimensionRefinery dimRefinery, bool combineReferences = true)
		{
			if (existingDimension == null || dimRefinery?.References == null || dimRefinery.References.Size == 0)
				return null;

			try
			{
				ReferenceArray existingReferences = existingDimension.References;
				if (existingReferences == null)
					return null;

				ReferenceArray finalReferences = dimRefinery.References;


				//Intelligent reference combination for frame dimension enhancement
				if (combineReferences)
				{
					finalReferences = CreateIntelligentCombinedReferenceArray(doc, existingReferences, dimRefinery.References);
				}

				//Early validation - catch -2147024809 errors early
				if (finalReferences == null || finalReferences.Size <= 1)
				{
					return null;
				}

				//Check if we gained any new references - if not, don't delete the existing dimension
				if (finalReferences.Size <= existingReferences.Size && dimRefinery.Settings != null && dimRefinery.Settings.DimensionOption != DimensionOption.OverallExtents)
				{
					//Reference combination didn't add anything new, return existing dimension
					return existingDimension;
				}

				//Get the original dimension line
				Line existingLine = existingDimension.Curve as Line;
				Line optimizedLine = CalculateOptimalDimensionLine(
					existingLine,
					dimRefinery.Line,
					finalReferences);

				if (optimizedLine == null)
					return null;

				//Capture the dimension type and view before deleting the original dimension
				DimensionType originalDimType = existingDimension.DimensionType;
				View originalView = existingDimension.View;

				//Delete the original dimension now that we have validated combined references and new dimension can be created
				doc.Delete(existingDimension.Id);


				Dimension newDimension = doc.Create.NewDimension(originalView, optimizedLine, finalReferences);

				if (newDimension != null && originalDimType != null)
				{
					newDimension.DimensionType = originalDimType;
					return newDimension;
				}

				return null;
			}
			catch (Exception ex)
			{
				GlyphLogger.Log(new TaskLog
				{
					ElementId = existingDimension?.Id?.ToString() ?? "Unknown",
					ElementName = "Element-based Dimension Modification",
					ElementAction = ElementAction.Dimension,
					Status = Status.Error,
					Notes = $"Failed to modify existing dimension with element analysis: {ex.Message}"
				});
			}

			return null;
		}

		/// <summary>
		/// Creates an intelligent combined reference array that only extends when new unique references are found.
		/// This removes redundant references and prevents dimensions from showing extra unnecessary references.
		/// </summary>
		/// <param name="doc">The document containing elements.</param>
		/// <param name="existingReferences">References from the existing dimension.</param>
		/// <param name="newReferences">References from the new element set.</param>
		/// <returns>Combined reference array with only unique references.</returns>
		private static ReferenceArray CreateIntelligentCombinedReferenceArray(Document doc, ReferenceArray existingReferences, ReferenceArray newReferences)
		{
			if (existingReferences == null && newReferences == null)
				return null;

			try
			{
				//Convert to List for easier manipulation and duplicate removal
				List<Reference> existingList = new List<Reference>();
				List<Reference> newList = new List<Reference>();

				//Add existing references to list
				if (existingReferences != null)
				{
					foreach (Reference reference in existingReferences)
					{
						if (reference != null)
							existingList.Add(reference);
					}
				}

				//Add new references to list
				if (newReferences != null)
				{
					foreach (Reference reference in newReferences)
					{
						if (reference != null)
							newList.Add(reference);
					}
				}

				//Identify only new unique references (not already in existing dimension)
				List<Reference> onlyNewReferences = new List<Reference>();

				foreach (Reference newRef in newList)
				{
					bool isDuplicate = false;
					foreach (Reference existingRef in existingList)
					{
						if (AreReferencesEquivalent(doc, existingRef, newRef))
						{
							isDuplicate = true;
							break;
						}
					}

					if (!isDuplicate)
					{
						onlyNewReferences.Add(newRef);
					}
				}

				//Just append new references to existing ones - no recreation
				List<Reference> combinedReferences = new List<Reference>();
				combinedReferences.AddRange(existingList);
				combinedReferences.AddRange(onlyNewReferences);

				//Sort before creating Revit ReferenceArray
				combinedReferences = SortReferencesForDimension(combinedReferences);

				//Convert back to Revit ReferenceArray
				ReferenceArray referenceArray = new ReferenceArray();
				foreach (Reference reference in combinedReferences)
				{
					referenceArray.Append(reference);
				}

				return referenceArray.Size > 0 ? referenceArray : null;
			}
			catch
			{
				//Fallback: return null (keep existing dimension unchanged)
				return null;
			}
		}


		/// <summary>
		/// Checks if two references point to the same element and face.
		/// </summary>
		/// <param name="doc">The document containing the elements.</param>
		/// <param name="ref1">First reference.</param>
		/// <param name="ref2">Second reference.</param>
		/// <returns>True if references are equivalent.</returns>
		private static bool AreReferencesEquivalent(Document doc, Reference ref1, Reference ref2)
		{
			if (ref1 == null || ref2 == null)
				return false;

			try
			{
				//Compare element IDs
				if (ref1.ElementId != ref2.ElementId)
					return false;

				// Compare stable representations, normalizing instance references
				try
				{
					string stable1 = ref1.ConvertToStableRepresentation(doc);
					if (stable1.Contains("INSTANCE"))
					{
						stable1 = $"{ExtractElementIdFromStableRepresentation(ref1, ref1.ConvertToStableRepresentation(doc))}:{ExtractReferenceNumberFromStableRepresentation(stable1)}";
					}
					string stable2 = ref2.ConvertToStableRepresentation(doc);
					if (stable2.Contains("INSTANCE"))
					{
						stable2 = $"{ExtractElementIdFromStableRepresentation(ref2, ref2.ConvertToStableRepresentation(doc))}:{ExtractReferenceNumberFromStableRepresentation(stable2)}";
					}
					return stable1 == stable2;
				}
				catch
				{
					//If stable representation fails, fall back to basic comparison
					return ref1.ElementId == ref2.ElementId;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Sorts references by their logical position for proper dimension creation.
		/// This ensures that dimensions are created in a sensible geometric order.
		/// </summary>
		/// <param name="references">List of references to sort.</param>
		/// <returns>Sorted list of references.</returns>
		private static List<Reference> SortReferencesForDimension(List<Reference> references)
		{
			try
			{
				//Sort references by their position (sum of X and Y coordinates)
				return references.OrderBy(r =>
				{
					try
					{
						Element element = RevitState.Document.GetElement(r.ElementId);
						if (element?.Location is LocationPoint locationPoint)
						{
							return locationPoint.Point.X + locationPoint.Point.Y;
						}
						if (element?.Location is LocationCurve locationCurve)
						{
							XYZ midPoint = locationCurve.Curve.Evaluate(0.5, true);
							return midPoint.X + midPoint.Y;
						}
						return 0.0;
					}
					catch
					{
						return 0.0;
					}
				}).ToList();
			}
			catch
			{
				//If sorting fails, return original order
				return references;
			}
		}

		/// <summary>
		/// Calculates the optimal dimension line position that encompasses all elements.
		/// Extends the existing dimension line to accommodate new elements while maintaining readability.
		/// </summary>
		/// <param name="existingLine">The current dimension line.</param>
		/// <param name="newLine">The desired dimension line.</param>
		/// <param name="combinedReferences">All elements that should be referenced.</param>
		/// <returns>Optimal dimension line position.</returns>
		private static Line CalculateOptimalDimensionLine(Line existingLine, Line newLine, ReferenceArray combinedReferences)
		{
			if (existingLine == null) return newLine;
			if (newLine == null) return existingLine;

			try
			{
				//Calculate the extent needed to encompass all elements
				XYZ dimDirection = existingLine.Direction;

				//Find min and max positions along the dimension direction
				List<XYZ> elementPositions = new List<XYZ>();

				foreach (Reference reference in combinedReferences)
				{
					try
					{
						Element element = RevitState.Document.GetElement(reference.ElementId);
						if (element?.Location is LocationPoint locationPoint)
						{
							elementPositions.Add(locationPoint.Point);
						}
						else if (element?.Location is LocationCurve locationCurve)
						{
							XYZ midPoint = locationCurve.Curve.Evaluate(0.5, true);
							elementPositions.Add(midPoint);
						}
					}
					catch
					{
						//Skip if can't get element position
					}
				}

				if (elementPositions.Count < 2) return existingLine;

				// Find the line's offset off the dimension direction (in plan, section or elevation, and for vertical lines)
				XYZ lineOffset = existingLine.GetEndPoint(0) - existingLine.GetEndPoint(0).DotProduct(dimDirection) * dimDirection;

				// Project all positions onto the dimension direction
				double minAlongDimension = double.MaxValue;
				double maxAlongDimension = double.MinValue;

				foreach (XYZ pos in elementPositions)
				{
					double projValue = pos.DotProduct(dimDirection);
					minAlongDimension = Math.Min(minAlongDimension, projValue);
					maxAlongDimension = Math.Max(maxAlongDimension, projValue);
				}

				//Add small offset for dimension readability
				double offset = 2.0; // 2 feet offset

				//Calculate optimal line endpoints
				XYZ startPoint = dimDirection * (minAlongDimension - offset) + lineOffset;
				XYZ endPoint = dimDirection * (maxAlongDimension + offset) + lineOffset;

				return Line.CreateBound(startPoint, endPoint);
			}
			catch
			{
				//Silent error handling
			}

			return existingLine;
		}

		/// <summary>
		/// Obtains the existing instance of Overall Dimension and replace references and dimension line
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="view"></param>
		/// <param name="dimRefinery"></param>
		/// <param name="dimensionsInView"></param>
		/// <returns>Tuple of the dimension, whether it was modified, and whether it was pinned.</returns>
		private static (Dimension dimension, bool wasModified, bool wasPinned) TryReuseOverallGridDimension(Document doc, View view,
			DimensionRefinery dimRefinery,
			List<Dimension> dimensionsInView)
		{
			//Find ANY existing Grid dimensions on current view, regardless of element proximity
			Dimension existingDimension = FindExistingGridDimensionsForOverallConversion(doc, view, dimRefinery, dimensionsInView);

			if (existingDimension == null)
			{
				return (null, false, false);
			}


			//Check if dimension is pinned
			if (existingDimension.Pinned)
			{
				//Log that the pinned dimension could not be modified
				GlyphLogger.Log(new TaskLog
				{
					ElementId = view?.Id?.ToString() ?? "Unknown",
					ElementName = view?.Title ?? "Unknown View",
					ElementAction = ElementAction.Dimension,
					Status = Status.Error,
					Notes = "Glyph tried to modify an existing dimension, but it was pinned."
				});
				return (existingDimension, false, true);
			}

			Dimension reusedDimension = ModifyExistingDimensionWithElements(doc, existingDimension, dimRefinery, combineReferences: false);

			if (reusedDimension != null)
			{
				return (reusedDimension, true, false);
			}

			return (null, false, false);
		}

		private static Dimension FindExistingGridDimensionsForOverallConversion(Document doc, View view, DimensionRefinery dimRefinery, List<Dimension> dimensionsInView)
		{
			try
			{
				//Extract element IDs once from the dimension refinery
				HashSet<string> newElementIds = ExtractElementIdsFromDimRefinery(view, dimRefinery);
				if (!newElementIds.Any())
					return null;

				foreach (Dimension existingDimension in dimensionsInView)
				{
					if (existingDimension == null || !existingDimension.IsValidObject)
						continue;

					//Check if this is a Grid dimension (all references are grids)
					if (!IsGridDimension(doc, existingDimension))
						continue;

					//Check if dimension lines are compatible
					if (!AreDimensionLinesCompatible(dimRefinery.Line, existingDimension.Curve as Line))
						continue;

					//Verify this is an OVERALL dimension by checking if it contains element references
					HashSet<string> existingElementIds = ExtractElementIdsFromDimension(existingDimension);
					if (!existingElementIds.Any())
						continue;


					//Reuse the Grid dimension when it qualifies as an overall dimension
					if (IsOverallDimension(newElementIds, existingElementIds))
					{
						return existingDimension;
					}
				}
			}
			catch (Exception ex)
			{
				GlyphLogger.Log(new TaskLog
				{
					ElementId = view?.Id?.ToString() ?? "Unknown",
					ElementName = view?.Title ?? "Unknown View",
					ElementAction = ElementAction.Dimension,
					Status = Status.Error,
					Notes = $"Error finding existing grid dimensions for overall conversion: {ex.Message}"
				});
			}

			return null;
		}

		/// <summary>
		/// Checks if all references of a dimension are Grid elements.
		/// </summary>
		/// <param name="doc">The document to search in.</param>
		/// <param name="dimension">The dimension to check.</param>
		/// <returns>True if the dimension references only grids.</returns>
		private static bool IsGridDimension(Document doc, Dimension dimension)
		{
			try
			{
				//A grid dimension must have references, all of which point to grids
				if (dimension?.References == null || dimension.References.Size == 0)
					return false;

				int gridReferenceCount = 0;
				int totalReferences = 0;

				foreach (Reference reference in dimension.References)
				{
					totalReferences++;
					if (reference?.ElementId != null && reference.ElementId != ElementId.InvalidElementId)
					{
						Element referencedElement = doc.GetElement(reference.ElementId);
						if (referencedElement != null)
						{
							//Check if it's directly a grid
							if (referencedElement is Grid)
							{
								gridReferenceCount++;
							}
							//Check if it's a linked element that references a grid
							else if (referencedElement is RevitLinkInstance linkInstance)
							{
								Document linkDoc = linkInstance.GetLinkDocument();
								if (linkDoc != null)
								{
									Element linkedElement = linkDoc.GetElement(reference.LinkedElementId);
									if (linkedElement is Grid)
									{
										gridReferenceCount++;
									}
								}
							}
						}
					}
				}

				//Consider it a grid dimension if ALL references are grids
				//This prevents false positives where only some references might be grids
				return totalReferences > 0 && gridReferenceCount == totalReferences;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Checks if an existing dimension should be treated as an OVERALL dimension.
		/// These dimensions should allow aggressive merging while filtering only extreme cases.
		/// </summary>
		/// <param name="newElementIds">Element IDs for the new dimension.</param>
		/// <param name="existingElementIds">Element IDs from an existing dimension.</param>
		/// <param name="isCurtainWallOverall">Whether the curtain wall overall rules apply.</param>
		/// <param name="isSectionOverall">Whether the section overall rules apply.</param>
		/// <returns>True if this is considered an OVERALL dimension that should allow merging.</returns>
		private static bool IsOverallDimension(HashSet<string> newElementIds, HashSet<string> existingElementIds, bool isCurtainWallOverall = false, bool isSectionOverall = false)
		{
			if (!newElementIds.Any() || !existingElementIds.Any())
				return false;

			try
			{
				//Section overall dimensions: strict requirement for exactly 2 references (outermost grids only)
				if (isSectionOverall)
				{
					//Section overall dimensions should have exactly 2 references for proper outermost grid merging
					return existingElementIds.Count == 2;
				}

				//Curtain wall overall dimensions: relaxed requirement for up to 5 references
				if (isCurtainWallOverall)
				{
					//Curtain wall overall dimensions can have up to 5 references to include extended structural elements
					return existingElementIds.Count <= 5;
				}

				//Regular overall dimension merging: require exactly 2 references (left and right edges)
				//This prevents merging small dimensions that have grids that intersect with curtain wall edges
				if (existingElementIds.Count != 2)
				{
					return false;
				}

				//Detect overall dimensions by checking if they have element overlap
				HashSet<string> intersection = newElementIds.Intersect(existingElementIds).ToHashSet();

				// Overall dimensions should share AT LEAST one element (otherwise they're not related)
				return intersection.Any();
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
