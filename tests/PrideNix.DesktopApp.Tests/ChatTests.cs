/*
 * These tests drive the chat plugin's API client, the ChatController singleton and the
 * Communication model against a FakeServer. The server answers scripted routes and records each
 * request. Every test that talks to the server first calls Start, which composes the core and chat
 * plugins, registers a fresh AmChatApi pointed at that server, signs in and empties the
 * controller's shared conversation list. Conversations are then seeded through Conversation, the
 * call under test runs, and the assertions read both the returned models and the recorded
 * request's path, query, method, authorization header or body.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Plugins.Chat;
using PrideNix.DesktopApp.Plugins.Chat.Api;
using PrideNix.DesktopApp.Plugins.Chat.Models;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using PrideNix.DesktopApp.Views;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// Chat jobs through AmChatApi, ChatController and Communication. Message holds brushes, so
    /// what creates one (merging, incoming notifications, sending) is followed in the code.
    /// </summary>
    public class ChatJobTests
    {
        private static AmChatApi Start(FakeServer server)
        {
            // Composition comes first so the registration that follows has the chat plugin to
            // attach the API and controller to.
            Seam.Compose(typeof(CorePlugin), typeof(ChatPlugin));
            var api = new AmChatApi().At(server);
            Seam.Register<ChatPlugin>(new IApi[] { api }, new IController[] { ChatController.Instance });
            Seam.SignIn("tok");
            // ChatController.Instance outlives each test, so conversations left by an earlier test
            // are removed here; the returned api is the registered instance, letting tests call it
            // directly.
            ChatController.Instance.Communications.Clear();
            return api;
        }

        /// <summary>
        /// Adding to the controller's own list is what makes the conversation visible to
        /// controller-level calls such as CheckUnreadMessages and TryStartCommunication; a null
        /// unread means no count has been set yet.
        /// </summary>
        private static Communication Conversation(string personId, int? unread = null)
        {
            var comm = new Communication() { Person = new Person() { Id = personId, LastName = "Lee" }, UnreadCount = unread };
            ChatController.Instance.Communications.Add(comm);
            return comm;
        }

        [Fact]
        public async Task UnreadCheckCountsConversationsAndResetsTheOnesNoLongerUnread()
        {
            using (var server = new FakeServer())
            {
                // p1 carries its counts as a list of two string values, while p3 carries a single
                // top-level count; p2 is left out of the answer on purpose.
                server.On("GET", "messages/unreadStatus", 200, "[{\"personId\":\"p1\",\"unreadMessageCounts\":[{\"unreadMessagesCount\":\"2\"},{\"unreadMessagesCount\":\"3\"}]},{\"personId\":\"p3\",\"unreadMessagesCount\":\"1\"}]");
                // Matches each per-person unread read and answers it with an empty list.
                server.On("GET", "/unread", 200, "[]");
                Start(server);
                var p1 = Conversation("p1");
                var p2 = Conversation("p2", 4);
                var p3 = Conversation("p3");
                await p2.TryAddMessageGroup("p2", "555-0102");
                // Gives p2 a group with a nonzero count, so the reset can be seen on both the
                // conversation and its group.
                p2.MessagesGroups[0].Unread = 4;

                await ChatController.Instance.CheckUnreadMessages(updateComms: true, checkStartedComms: true);

                // Worked case: p1's two entries, 2 and 3, are summed to 5, and p3's single entry
                // gives 1.
                Assert.Equal(5, p1.UnreadCount);
                Assert.Equal(1, p3.UnreadCount);
                // p2 is absent from the unread answer, so both its own count and its group's count
                // are expected to drop from 4 to 0.
                Assert.Equal(0, p2.UnreadCount);
                Assert.Equal(0, p2.MessagesGroups[0].Unread);
                // The recorded requests show that p1's unread list was fetched with the signed-in
                // token, and that p2, which is no longer unread, was never asked for.
                Assert.Equal("Bearer tok", server.Last("person/p1/unread").Authorization);
                Assert.Null(server.Last("person/p2/unread"));
            }
        }

        [Fact]
        public async Task OpeningReadsThePersonWithMessagesAndGroupsItsAddresses()
        {
            using (var server = new FakeServer())
            {
                // The person has two recipient addresses, and only the second can send text; one
                // exchanged message is included.
                server.On("GET", "person/p1", 200, "{\"firstName\":\"Ann\",\"lastName\":\"Lee\",\"listOfRecipients\":[{\"recipientAddressRaw\":\"5550100\",\"canSendText\":false},{\"recipientAddressRaw\":\"5550101\",\"canSendText\":true}],\"communicationsExchanged\":[{\"id\":\"9\",\"content\":\"hi\",\"toPractice\":true}]}");
                var api = Start(server);
                var comm = new Communication() { Person = new Person() { Id = "p1" } };

                var data = await api.GetPersonData("p1");
                // The person's phone number is added as a group first, then each recipient is
                // tried in turn.
                await comm.TryAddMessageGroup("p1", data.Data.GetPhoneNumber());
                foreach (var r in data.Data.ListOfRecipients)
                {
                    await comm.TryAddMessageGroup(r);
                }

                // By default the read asks for messages and caps them at 100.
                Assert.Equal("?withmessages=True&nbMessages=100", server.Last("person/p1").Query);
                Assert.Equal("Lee", data.Data.LastName);
                Assert.Equal("hi", data.Data.CommunicationsExchanged.Single().Content);
                // Three adds leave two groups, so an address already present gets no second group;
                // the text-capable address ends up first.
                Assert.Equal(new[] { "5550101", "5550100" }, comm.MessagesGroups.Select(g => g.RecipientAddress));

                await api.GetPersonData("p1", false);
                // Passing false drops the message cap and sends only the flag.
                Assert.Equal("?withmessages=False", server.Last("person/p1").Query);
            }
        }

        [Fact]
        public async Task MarkAsReadTakesTheAnswersOwnSuccessFlag()
        {
            using (var server = new FakeServer())
            {
                // The HTTP status is 200, but the body reports failure.
                server.On("POST", "messages/M.7/markAsRead", 200, "{\"success\":false,\"message\":\"already read\"}");
                var api = Start(server);

                var response = await api.MarkAsRead("M.7");

                // The response's Ok follows the body's success flag rather than the HTTP status.
                Assert.False(response.Ok);
                Assert.Equal("already read", response.Message);
                Assert.Equal("POST", server.Last("markAsRead").Method);
            }
        }

        [Fact]
        public async Task RepliesGoAsTextMessageOrAsMmsWithTheImage()
        {
            using (var server = new FakeServer())
            {
                server.On("POST", "messages/textMessage/send", 200, "{\"id\":\"11\"}");
                server.On("POST", "messages/mms/send", 200, "{\"id\":\"12\"}");
                var api = Start(server);
                var image = Path.Combine(Path.GetTempPath(), "chat-test.png");
                // The image is plain text, so its bytes can be found verbatim in the recorded
                // multipart body.
                File.WriteAllText(image, "PNGDATA");

                var sms = await api.SendSMS(new MessageSmsPostModel() { PersonId = "p1", RecipientAddress = "555-0101", TextContent = "hello", LocationId = "L1" });
                var mms = await api.SendMMS(new MessageMmsPostModel() { PersonId = "p1", RecipientAddress = "555-0101", TextContent = "look", LocationId = "L1", Media = image });

                Assert.Equal("11", sms.Data.Id);
                // A text message goes as a JSON body with camel-cased field names.
                var body = JObject.Parse(server.Last("textMessage/send").Body);
                Assert.Equal("hello", (string)body["textContent"]);
                Assert.Equal("555-0101", (string)body["recipientAddress"]);
                Assert.Equal("12", mms.Data.Id);
                // An MMS goes as a multipart form whose parts carry the model's property names and
                // the file's content.
                var form = server.Last("mms/send").Body;
                Assert.Contains("name=\"TextContent\"", form);
                Assert.Contains("PNGDATA", form);
            }
        }

        [Fact]
        public async Task AnIncomingMessageIsReadWithItsPerson()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "messages/M.42", 200, "{\"id\":\"42\",\"personId\":\"p1\",\"lastName\":\"Lee\",\"toPractice\":true,\"sent\":\"2024-05-01T10:00:00\"}");
                var api = Start(server);

                var message = await api.GetMessage("M.42");

                Assert.Equal("p1", message.Data.PersonId);
                Assert.Equal("Lee", message.Data.LastName);
                Assert.True(message.Data.ToPractice);
                // The message id is put into the path verbatim, under the chat API's versioned
                // root.
                Assert.Equal("/AmChatApi/v1/messages/M.42", server.Last("M.42").Path);
            }
        }

        [Fact]
        public async Task TheNotificationsTabFindsTheClientOfAMessageThroughTheChatController()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "messages/M.42", 200, "{\"id\":\"42\",\"personId\":\"p1\"}");
                Start(server);

                // The controller is fetched by name through the views' IChatController interface,
                // which is how the notifications tab reaches it.
                var chat = Seam.App.GetControllerAs<PrideNix.DesktopApp.Views.Controls.IChatController>("ChatController");

                // The person id comes from reading the message by its id.
                Assert.Equal("p1", await chat.GetPersonIdFromCommunicationId("M.42"));
            }
        }

        [Fact]
        public async Task ConversationsAreKeptAsChatdataAndRestoredByPerson()
        {
            using (var server = new FakeServer())
            {
                // A 404 makes the refresh during restore fail, but the request is still recorded
                // for the query check.
                server.On("GET", "person/p1", 404, "{}");
                Start(server);
                var comm = Conversation("p1", 2);
                await comm.TryAddMessageGroup("p1", "555-0101");

                // The stored copy holds the person id and unread count, but none of the
                // conversation's message groups.
                var stored = await Storage.ReadData<List<Communication>>("chatdata");
                comm.MessagesGroups.Clear();
                await ChatController.Instance.RestoreLocalData();

                Assert.Equal("p1", stored.Single().Person.Id);
                Assert.Equal(2, stored.Single().UnreadCount);
                Assert.Empty(stored.Single().MessagesGroups);
                // Restoring asks the server for each stored person without messages.
                Assert.Equal("?withmessages=False", server.Last("person/p1").Query);
            }
        }
        [Fact]
        public async Task ManyCallersStartingOnePersonsConversationAtOnceAllGetIt()
        {
            using (var server = new FakeServer())
            {
                Start(server);
                var comm = Conversation("p1");
                await comm.TryAddMessageGroup("p1", "555-0101");

                // Eight workers each make 20000 calls, 160000 in all, and every call must return
                // the one existing conversation rather than a new one.
                var callers = Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(async () =>
                {
                    for (int i = 0; i < 20000; i++)
                    {
                        Assert.Same(comm, await ChatController.Instance.TryStartCommunication("p1", false));
                    }
                })));

                // The 30-second bound turns a deadlock into a failure instead of a hung run.
                Assert.Same(callers, await Task.WhenAny(callers, Task.Delay(30000)));
                // Awaiting again rethrows any assertion failure raised inside a worker.
                await callers;
            }
        }

        [Fact]
        public void ClearingTheShownConversationLeavesNoRecipients()
        {
            var vm = new PrideNix.DesktopApp.Views.Controls.ChatMessagesControl.Vm() { Communication = new Communication() { Person = new Person() { Id = "p1" } } };

            // Setting the conversation to null is expected to report no recipients and to drop the
            // selected group.
            vm.Communication = null;

            Assert.True(vm.NoRecipients);
            Assert.Null(vm.SelectedMessageGroup);
        }

        /// <summary>
        /// Registers the provider-services API on the core plugin against the same server; it is
        /// meant to be called after Start, which does the composing.
        /// </summary>
        private static AmProviderServicesApi Provider(FakeServer server)
        {
            var provider = new AmProviderServicesApi().At(server);
            Seam.Register<CorePlugin>(new IApi[] { provider });
            return provider;
        }

        [Fact]
        public async Task ComposeFillsTheTemplateAndOffersAnImageOnlyWhenTheAccountAllowsMms()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "messagetemplates", 200, "{\"content\":\"See you soon, Ann\"}");
                // The account allows MMS, which is what enables the image upload button below.
                server.On("GET", "accounts/me", 200, "{\"account\":{\"mmsAuthorized\":true}}");
                Start(server);
                Provider(server);
                var vm = new ComposeMessageWindow.Vm() { Patient = new PatientDto() { Id = "c1" } };
                var texted = new TaskCompletionSource<bool>();
                // MessageText is filled after the template is chosen and may arrive later, so the
                // test waits for its change notification, capped at 5 seconds.
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == "MessageText") texted.TrySetResult(true); };

                vm.SelectedMessageTemplate = new MessageTemplate() { Id = "t1" };
                vm.IsMmsAuthorized = await Seam.App.GetPlugin<ChatPlugin>().IsMmsAuthorized();
                vm.SelectedPhone = new PhoneInfoDto() { CanSendText = true };
                await Task.WhenAny(texted.Task, Task.Delay(5000));

                Assert.Equal("See you soon, Ann", vm.MessageText);
                // The template read names both the template and the patient.
                Assert.Equal("?templateId=t1&patientId=c1", server.Last("messagetemplates").Query);
                Assert.True(vm.ButtonSendMessageEnabled);
                Assert.True(vm.ButtonUploadImageEnabled);
                // A phone that cannot text disables both buttons, and the send button shows that
                // phone's label instead.
                vm.SelectedPhone = new PhoneInfoDto() { CanSendText = false, CanSendTextLabel = "Landline" };
                Assert.False(vm.ButtonSendMessageEnabled);
                Assert.False(vm.ButtonUploadImageEnabled);
                Assert.Equal("Landline", vm.ButtonSendTextContent);
            }
        }

        [Fact]
        public async Task AttachmentTemplatesComeFromTheAccountReadOnceForAWhile()
        {
            using (var server = new FakeServer())
            {
                // The account answer holds both attachment templates but no MMS flag.
                server.On("GET", "accounts/me", 200, "{\"account\":{\"attachThumbDownloadTemplateURL\":\"http://files/thumb/@DocumentID\",\"attachDownloadTemplateURL\":\"http://files/full/@DocumentID\"}}");
                Start(server);
                var plugin = Seam.App.GetPlugin<ChatPlugin>();

                Assert.Equal("http://files/full/@DocumentID", await plugin.GetAttachToken1x1());
                Assert.Equal("http://files/thumb/@DocumentID", await plugin.GetAttachToken());
                // With no MMS flag in the account, MMS is reported as not allowed.
                Assert.False(await plugin.IsMmsAuthorized());
                // Three plugin calls produce a single account read, so the account is cached and
                // reused.
                Assert.Single(server.Requests, r => r.Path.EndsWith("accounts/me"));
            }
        }

        [Fact]
        public async Task TheStoredTextMessageChoiceIsTheOneTheToastRuleReads()
        {
            using (var server = new FakeServer())
            {
                // The server's preference is a raw number that is assigned straight to
                // ShowTextMessages.
                server.On("GET", "accounts/me/preferences", 200, "{\"notificationSettings\":{\"showTextMessageNotifications\":20}}");
                Start(server);
                var provider = Provider(server);
                var settings = Seam.App.GetPlugin<ChatPlugin>().Settings;
                // Before the preference is applied, the default choice passes the toast
                // availability check.
                Assert.True(settings.Availability.CheckAvailability(settings.ShowTextMessages));

                settings.ShowTextMessages = (await provider.GetGeneralPreferences()).Data.notificationSettings.showTextMessageNotifications;

                Assert.Equal(ChatAvailabilityType.Never, settings.ShowTextMessages);
                // Once the preference reads back as Never, the same check refuses, so text-message
                // toasts stay hidden.
                Assert.False(settings.Availability.CheckAvailability(settings.ShowTextMessages));
            }
        }
    }
}
