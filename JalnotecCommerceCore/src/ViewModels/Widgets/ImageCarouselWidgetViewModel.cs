/*
 * Presents a carousel widget's child slides for binding. Assigning Widget converts each slide's
 * image path and link, then UpdateDataSource publishes the slide list to CarouselSlides when a
 * reload is forced or the slides differ. Tapping a slide runs SelectHeaderImage, which hands the
 * slide's link to the platform service to open. The slide timer delays are bindable values whose
 * defaults are set at construction.
 */
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    public class ImageCarouselWidgetViewModel : WidgetViewModel
    {
		public const float CarouselAspectRatio = 2.5F;

        protected readonly IPlatformService platformService;

        private CarouselWidget widget;
        public CarouselWidget Widget
        {
            get { return widget; }
            set
            {
                // Image paths and links are rewritten in place on the incoming child slides before
                // the equality check, so slides reach CarouselSlides with converted URLs.
                if (value.ChildWidgets != null)
                {
                    value.ChildWidgets.ForEach(s => s.ImagePath = s.ImagePath.MakeImageUrl(true));
                    value.ChildWidgets.ForEach(s => s.Link = s.Link.MakeAbsoluteUrl());
                }
                
                // Assigning a widget equal to the current one, by Equals, keeps the old instance
                // and skips the refresh of the slide list.
                if (widget != null && widget.Equals(value))
                {
                    return;
                }
                widget = value;
                UpdateDataSource();
            }
        }

        private float slideTimerDelay;
        public float SlideTimerDelay
        {
            get { return slideTimerDelay; }
            set
            {
                slideTimerDelay = value;
                RaisePropertyChanged(() => SlideTimerDelay);
            }
        }

        private float slideTimerRestartDelay;
        public float SlideTimerRestartDelay
        {
            get { return slideTimerRestartDelay; }
            set
            {
                slideTimerRestartDelay = value;
                RaisePropertyChanged(() => SlideTimerRestartDelay);
            }
        }

        private List<CarouselSlideWidget> carouselSlides;
        public List<CarouselSlideWidget> CarouselSlides
        {
            get { return carouselSlides; }
            set
            {
                carouselSlides = value;
                RaisePropertyChanged(() => CarouselSlides);
            }
        }

        private MvxCommand<CarouselSlideWidget> selectHeaderImage;
		public MvxCommand<CarouselSlideWidget> SelectHeaderImage
		{
			get {
				// Created on first read and then reused, so every binding gets the same command
				// instance.
				selectHeaderImage = selectHeaderImage ?? new MvxCommand<CarouselSlideWidget>(OpenSlideLink);
				return selectHeaderImage;
			}
		}

        public ImageCarouselWidgetViewModel(IMvxNavigationService navigationService, ITrackingService trackingService, IPlatformService platformService)
            : base(navigationService, trackingService)
        {
            this.platformService = platformService;

            // The defaults are written straight to the fields, so no change notification fires
            // during construction.
            slideTimerDelay = 5.0f;
            slideTimerRestartDelay = 3.0f;
        }

        private void UpdateDataSource()
        {
            // A missing widget, or a widget without children, clears the slides shown.
            if (Widget?.ChildWidgets == null)
            {
                CarouselSlides = null;
                return;
            }

            // True only when a list is already shown and holds the same slides in the same order
            // by Equals; on a first load carouselSlides is null, so this is false and the slides
            // are always published.
            var anySlideChanges = carouselSlides != null && carouselSlides.SequenceEqual(Widget.ChildWidgets);

            // Reload if forced or there have been changes to the slides.
            if (ShouldForceLoadData || !anySlideChanges)
            {
                // IsLoading is raised and cleared around the synchronous assignment of the new
                // list.
                IsLoading = true;

                CarouselSlides = Widget.ChildWidgets;

                IsLoading = false;
            }
        }

        private void OpenSlideLink(CarouselSlideWidget selectedViewModel)
        {
            // Tapping a null slide, or a slide without a link, does nothing.
            if (selectedViewModel?.Link == null)
            {
                return;
            }

            platformService.DisplayUrl(selectedViewModel.Link);
        }
    }
}
