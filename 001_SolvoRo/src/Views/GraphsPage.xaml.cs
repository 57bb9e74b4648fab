/*
 * Code-behind for a page of graphs. On appearing, it either starts loading dates through the bound
 * GraphsViewModel, if data has not been read yet, or re-enables graph updates; on disappearing, it
 * disables them. Each toggle handler passes its switch state to a matching visibility setter.
 * Every view-model call is skipped when the binding context is not a GraphsViewModel.
 */
using System;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GraphsPage : ContentPage {

		public GraphsPage() {
			InitializeComponent();
			// On Android only, the back button and all toolbar items are removed.
			if(Device.RuntimePlatform == Device.Android) {
				NavigationPage.SetHasBackButton(this, false);
				ToolbarItems.Clear();
			}
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			if(BindingContext is GraphsViewModel viewModel) {
				if(!viewModel.DataRead) {
					// The load is queued on the main thread and not awaited, so OnAppearing
					// returns before UpdateDates completes.
					Device.BeginInvokeOnMainThread(async () => {
						await viewModel.UpdateDates();
					});
				}
				else {
					// Data is already read, so updates are re-enabled without reloading.
					viewModel.CanUpdateGraphs = true;
				}
			}	
		}

		protected override void OnDisappearing() {
			base.OnDisappearing();
			if(BindingContext is GraphsViewModel viewModel) {
				// OnAppearing sets this back to true only when data was already read.
				viewModel.CanUpdateGraphs = false;
			}
		}

		/// <summary>
		/// e.Value is the switch's new on/off state; the handlers below follow the same pattern.
		/// </summary>
		void ColdroomToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetColdroomIsVisible(e.Value);
			}
		}

		void SetpointToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetSetpointIsVisible(e.Value);
			}
		}

		void LimitsToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetLimitsAreVisible(e.Value);
			}
		}

		void EvaporatorToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetEvaporatorIsVisible(e.Value);
			}
		}

		void CondenserToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetCondenserIsVisible(e.Value);
			}
		}

		void AdditionalToggled(object sender, ToggledEventArgs e) {
			if(BindingContext is GraphsViewModel viewModel) {
				viewModel.SetAdditionalIsVisible(e.Value);
			}
		}
	}
}
