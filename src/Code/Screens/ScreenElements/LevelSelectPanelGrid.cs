/*
 * Lays level buttons out on carousel pages. init clones one grid per levelsPerScreen levels and
 * one button per level into it, then hides the two templates. It binds the buttons via refresh,
 * then wires the optional page arrows and pagination bar to the carousel. Page spacing follows the
 * panel width.
 */
using AdvancedInspector;
using Assets.Code.Models;
using Assets.Code.Rendering;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELLib.Components.ui;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
	public class LevelSelectPanelGrid : LevelSelectPanelBase, IScreenElement {
		[SerializeField] private GameObject grid;
		[SerializeField] private LevelButton button;

		[SerializeField] private int levelsPerScreen = 12;

		[SerializeField, Group("Optional")]
		private GameObject prevPage;
		[SerializeField, Group("Optional")]
		private GameObject nextPage;
		[SerializeField, Group("Optional")]
		private BlockBar pagination;
		[SerializeField]
		private Carousel carousel;

		[SerializeField] private int carouselOffset;
		[SerializeField] private int carouselMinDistance;

		private int totalPages { get { return carousel.elementsCount; } }

		public void init(WorldModel world) {
			// Base init stores the world before refresh binds the buttons to it.
			base.init(world);

			GameObject currentGrid = null;
			carousel.editElements(list => {
				for (int i = 0; i < world.binding.numberOfLevels; i++) {
					// A new page starts at every multiple of levelsPerScreen: 30 levels at 12 per
					// screen open pages at 0, 12 and 24, holding 12, 12 and 6 buttons.
					if (i%levelsPerScreen == 0) {
						currentGrid = GameObject.Instantiate(grid);
						list.Add(new CarouselGameObject(currentGrid));
					}
					// A clone of the button template per level goes into the current page and the
					// panel's button list.
					var b = GameObject.Instantiate(button);
					b.transform.SetParent(currentGrid.transform, false);
					buttons.Add(b);
				}
			}, false);

			button.gameObject.SetActive(false);
			grid.SetActive(false);

			refresh();

			if (prevPage) prevPage.uiClick().subscribe(gameObject, _ => carousel.prevPage());
			if (nextPage) nextPage.uiClick().subscribe(gameObject, _ => carousel.nextPage());
			if (pagination) {
				// The bar counts from 1 and the carousel from 0, hence the shift in both
				// directions.
				pagination.click.subscribe(gameObject, number => carousel.setPageAnimated(number - 1));
				pagination.maxActions = (uint)totalPages;
				carousel.page.subscribe(gameObject, index => pagination.activeActions = index + 1);
			}
		}
		
		protected override void OnRectTransformDimensionsChange() {
			var rt = (RectTransform)transform;
			// Spacing is half the width plus the offset, floored at the minimum: width 800, offset
			// 50 and minimum 300 give 450.
			carousel.SpaceBetweenSelectedAndAdjacentPages = carousel.SpaceBetweenOtherPages =
				Mathf.Max(carouselMinDistance, rt.rect.width/2f + carouselOffset);
		}
	}
}
