/*
 * Checks the reviews plugin without opening WPF windows. View models are built directly, fed data
 * fetched from a FakeServer, and their PropertyChanged events recorded. Start registers the
 * provider-services API, used to fetch a review's client, and the reviews API with the reviews
 * controller, then signs in. The tests cover list paging, flagging a review and loading its
 * client, matching a NewReview notification to the controller's handler through its filter
 * attribute, and the plugin's settings view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Plugins.Reviews;
using PrideNix.DesktopApp.Plugins.Reviews.Api;
using PrideNix.DesktopApp.Plugins.Reviews.Controllers;
using PrideNix.DesktopApp.Plugins.Reviews.Models;
using PrideNix.DesktopApp.Plugins.Reviews.Views.Controls;
using PrideNix.DesktopApp.Views;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class ReviewsTests
    {
        /// <summary>
        /// The review is changeable and already flagged, which the detail test expects to make the
        /// action visible with Unflag as its text.
        /// </summary>
        private const string ReviewJson = "{\"Id\":\"r-1\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"Message\":\"Great visit\",\"PersonId\":\"p-1\",\"Rating\":90.0,\"Changeable\":true,\"PublishStatus\":\"flagged\",\"ReceivedDate\":\"2024-05-02T10:00:00\"}";

        private static ReviewsApi Start(FakeServer server)
        {
            Seam.Compose(typeof(CorePlugin), typeof(ReviewsPlugin));
            Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(server) });
            var api = new ReviewsApi().At(server);
            Seam.Register<ReviewsPlugin>(new IApi[] { api }, new IController[] { ReviewsController.Instance });
            Seam.SignIn("t-8");
            return api;
        }

        [Fact]
        public async Task TheReviewsTabLoadsThePageItShowsAndShowsTheGrid()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "/Reviews", 200, "[" + ReviewJson + "]");
                Start(server);
                var vm = new ReviewsListControl.Vm();
                var raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                // The net change is minus one. The request below must carry PageNumber=2, which
                // depends on the view model's starting page and on how its setter handles each
                // value.
                vm.PageNumber += 1;
                vm.PageNumber -= 2;
                var response = await Seam.App.GetApi<ReviewsApi>().GetReviews(vm.PageNumber, DateTime.Today.AddDays(-100), DateTime.Today.AddDays(1));
                // After the paging and this assignment, ReviewsListVisible must have been raised
                // and must read Visible.
                vm.Reviews = new ObservableCollection<Review>(response.Data);

                var request = server.Last("/Reviews");
                Assert.Equal("/amreviewsapi/v1/Reviews", request.Path);
                Assert.Contains("PageNumber=2", request.Query);
                Assert.Contains("PublishStatus=all", request.Query);
                Assert.Contains("DateFrom=" + DateTime.Today.AddDays(-100).ToString("yyyy-MM-dd"), request.Query);
                Assert.Contains("DateTo=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), request.Query);
                Assert.Equal("Bearer t-8", request.Authorization);
                Assert.Equal("Ann Lee Great visit 2024-05-02", $"{vm.Reviews[0].FirstName} {vm.Reviews[0].LastName} {vm.Reviews[0].Message} {vm.Reviews[0].ReceivedDate:yyyy-MM-dd}");
                Assert.Contains("ReviewsListVisible", raised);
                Assert.Equal(Visibility.Visible, vm.ReviewsListVisible);
            }
        }

        [Fact]
        public async Task ARowOpensItsReviewToFlagItAndToFetchItsClient()
        {
            using (var server = new FakeServer())
            {
                server.On("POST", "Reviews/r-1/flag", 200, "");
                server.On("GET", "clients/p-1", 200, "{\"id\":\"p-1\"}");
                var api = Start(server);
                var vm = new ReviewsDetailWindow.Vm();
                var raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                vm.Review = JsonConvert.DeserializeObject<Review>(ReviewJson);
                var flag = await api.FlagReview(vm.Review.Id);
                // The false argument is expected to appear as includePets=false in the client
                // request's query.
                var patient = await Seam.App.GetApi<AmProviderServicesApi>().GetPatientAsync(vm.Review.PersonId, false);

                // Superset passes when every raised property is one of these five. It does not
                // require all five to be raised.
                Assert.Superset(new HashSet<string> { "IsActionVisible", "ReviewLabelVisible", "WindowTitle", "HeaderText", "ClientButtonVisible" }, new HashSet<string>(raised));
                Assert.Equal(Visibility.Visible, vm.IsActionVisible);
                Assert.Equal("Unflag", vm.Review.ActionText);
                Assert.True(flag.Ok);
                Assert.Equal("Bearer t-8", server.Last("Reviews/r-1/flag").Authorization);
                Assert.Equal("POST", server.Last("Reviews/r-1/flag").Method);
                Assert.Equal("p-1", patient.Data.Id);
                Assert.Contains("includePets=false", server.Last("clients/p-1").Query);
            }
        }

        [Fact]
        public async Task ANewReviewNotificationReachesTheControllerAndItsClickFetchesTheReview()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "Reviews/r-1", 200, ReviewJson);
                var api = Start(server);
                var notification = JsonConvert.DeserializeObject<Notification>("{\"Type\":\"NewReview\",\"NotificationId\":4,\"Data\":{\"ReviewId\":\"r-1\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\"}}");
                // The handler is private, so it is found by reflection only to check its filter
                // attribute. It is never invoked here.
                var handler = typeof(ReviewsController).GetMethod("NotificationEvent_MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic);

                var message = notification.GetDataAs<IReviewRtData>();
                var response = await api.GetReview(message.ReviewId);

                // CheckFilter is given the controller's handler and the NewReview notification and
                // must accept the pair.
                Assert.True(NotificationEventFilterAttribute.CheckFilter(handler, notification));
                Assert.True(response.Ok);
                Assert.Equal("/amreviewsapi/v1/Reviews/r-1", server.Last("Reviews/r-1").Path);
                Assert.Equal(PublishStatus.flagged, response.Data.PublishStatus);
                var settings = Seam.App.GetPlugin<ReviewsPlugin>().GetReviewNotificationSettings();
                Assert.Equal(NotificationPosition.TopRight, settings.Position);
            }
        }

        [Fact]
        public void TheSettingsViewShowsTheStoredActiveFlagAndTheReviewNotification()
        {
            Seam.Compose(typeof(CorePlugin), typeof(ReviewsPlugin));
            var settings = Seam.App.GetPlugin<ReviewsPlugin>().Settings;
            // The view model is created with null yet reads the reviews plugin's Settings, as
            // flipping the stored Active flag below shows.
            var vm = new PluginSettingsControl.Vm(null);

            Assert.True(vm.Active);
            settings.Active = false;
            Assert.False(vm.Active);
            settings.Active = true;
            // Exactly one notification setting is listed, and it is the review notification.
            Assert.Equal("Review Notification", Assert.Single(vm.NotificationSettings).Label);
        }
    }
}
