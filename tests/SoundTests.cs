/*
 * Holds two test classes. The first streams a short Ogg tone through the music system from a
 * resource bank built on a temporary asset folder. The second checks that Steam stat changes are
 * held back and then stored in one batch once their delay runs out. The music test quietly passes
 * when no OpenAL device can be opened. The stats test configures its user and data folder through
 * environment variables read by SteamManager.Initialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using Xunit;

namespace Tests
{
    public class SoundTests
    {
        // A quarter second of a 440 Hz tone, mono Ogg Vorbis at 8 kHz.
        const string Ogg = "T2dnUwACAAAAAAAAAABmPuA+AAAAAFjZeYcBHgF2b3JiaXMAAAAAAUAfAAAAAAAAQB8AAAAAAACZAU9nZ1MAAAAAAAAAAAAAZj7gPgEAAACEOfcfCmD//////////5ADdm9yYmlzNAAAAFhpcGguT3JnIGxpYlZvcmJpcyBJIDIwMjAwNzA0IChSZWR1Y2luZyBFbnZpcm9ubWVudCkBAAAAGAAAAENvbW1lbnQ9UHJvY2Vzc2VkIGJ5IFNvWAEFdm9yYmlzD0JDVgEAAAEADFIUISUZU0pjCJVSUikFHWNQW0cdY9Q5RiFkEFOISRmle08qlVhKyBFSWClFHVNMU0mVUpYpRR1jFFNIIVPWMWWhcxRLhkkJJWxNrnQWS+iZY5YxRh1jzlpKnWPWMUUdY1JSSaFzGDpmJWQUOkbF6GJ8MDqVokIovsfeUukthYpbir3XGlPrLYQYS2nBCGFz7bXV3EpqxRhjjDHGxeJTKILQkFUAAAEAAEAEAUJDVgEACgAAwlAMRVGA0JBVAEAGAIAAFEVxFMdxHEeSJMsCQkNWAQBAAAACAAAojuEokiNJkmRZlmVZlqZ5lqi5qi/7ri7rru3qug6EhqwEAIAAABhGoXVMKoMQQ8pDhBRj0DOjEEMMTMYcY040pAwyiDPFkDKIWywuqBAEoSErAoAoAADAGMQYYgw556RkUiLnmJROSgOdo9RRyiiVFEuMGaUSW4kxgs5R6ihllEKMpcWMUomxxFQAAECAAwBAgIVQaMiKACAKAIAwBimFlEKMKeYUc4gx5RyDDDHGIGTOKegYk05K5ZyTzkmJGGPOMQeVc05K56Ry0EnJpBMAABDgAAAQYCEUGrIiAIgTADBIkqZZmiaKlqaJomeKquqJoqpanmeanmmqqmeaqmqqquuaqurKlueZpmeaquqZpqqKpuq6pqq6rqeqtmy6qi6brmrbruz6tmu7vu6pqmybqivrpurKuurKtu66tu1Lnqeqoqq6rmeqrqu6rm6rrmvbmmrKrqm6sm26ri27smzrrizrumaqrmy6qi2brizrruzatirLui+6rm6rsqz7qiz7vmzruu7auvCLrmvrqizrvirLvjHbtvDLui4ckyeqqqeqruuZquuqrmvbquvauqaarmy6ri2bqivbqizrtivLtq6ZqiybrivbpuvKsirLvu/Ksm6LruvrpizruirLwu7qujHMtq37ouvquirLuq/Ksq67uu77sm4Lu6aqum7Ksq+bsqz7tq4Ly6zbujG6ru+rsi38qiwLv677wjLrPmN0XV9XbVkYVtn2fd33lWPWdWFZbVv5XVtnvL5uDLtu/MqtC8uy2raxzLqtLK+vG8Mu7Hxb+JWaqtq26bq6bsqyr8u6LrR13VdG1/V91bZ9X5Vl37eFX2kbw7CMrqv7qizrwmvLyi/rurDswi8sq20rv6vryjDburDcvrAsv+4Ly6rbvu/qutK1dWW5fZ+xK7fxCwAAGHAAAAgwoQwUGrIiAIgTAEAQcg4pBqFiCkIIoaQQQioVY1Iy5qRkzkkppZQUSkmtYkxK5pyUzDEpoZSWSimphFJaKqXEFEppLaXWYkqpxVBKa6Wk1kpJraWUYkytxRgxJiVzTkrmnJSSUmslldYy5yhlDkrqIKSUSiqtpNRi5pykDjorHYTUSioxlZRiC6nEVkpqraQUYysx1dRajiGlGEtKsZWUWm0x1dZaqzViTErmnJTMOSolpdZKKq1lzknqILTUOSippNRiKinFyjlJHYSUMsiolJRaK6nEElKJrbQUYympxdRirinFFkNJLZaUWiypxNZijLW1VFMnpcWSUowllRhbrLm21moMpcRWSouxpJRbazHXFmOOoaQWSyuxlZRabLXl2FrLNbVUY0qt1hZjjTHllGutPafWYk0x1dparLnVllvMtedOSmullBZLSjG21mKNMeYcSmmtpBRbKSnG1lqtrcVcQymxldJaLKnE2GKstcVWY2qtxhZbraW1WmutvcZWWy6t1dxirD21lGusteZYU20FAAAMOAAABJhQBgoNWQkARAEAAMYwxhiERinHnJPSKOWcc1Iq5yCEkFLmHIQQUsqcg1BKS5lzEEpJKZSSUmqthVJSaq21AgAAChwAAAJs0JRYHKDQkJUAQCoAgMFxNE0UVdV1fV+xLFFUVdeVbeNXLE0UVVV2bVv4NVFUVde1bdsWfk0UVVV2Zdm2haKqurJt27JuC8Ooqq5r27Jt66iuq9u6rdu6L1RdWZZtW7d1Hde2dd32dV34GbNt67Zu677wIwxH3/gh5OP7dEIIAABPcAAAKrBhdYSTorHAQkNWAgAZAACAMUoZhRgzSDGmGGNMMcaYAACAAQcAgAATykChISsCgCgAAMA555xzzjnnnHPOOeecc84555xzjjHGGGOMMcYYY4wxxhhjjDHGGGOMMcYYY4wxxhhjTADAToQDwE6EhVBoyEoAIBwAAEAIISkppZRSShFTzkFJKaWUUqoUg4xKSimllFKkFHWUUkoppZQipaCkklJKKaWUSUkppZRSSimljDpKKaWUUkoppZRSSimllFJKKaWUUkoppZRSSimllFJKKaWUUkoppZRSSimllFJKKaWUUkoppZRSSimllFJKKaWUUkoppVRKKaWUUkoppZRSSimlFABg8uAAAJVg4wwrSWeFo8GFhqwEAHIDAACFGIMQQmmtpFRSSiVVzkEoJZSUSkoplZRSqpiDEEoqqaWSUkoptdJBKKGUUEopJZRSSiglhBBKCaGUVEIrqYRSSgehhBJCKaGEVEopJZTOQSghhQ5CSaWU1EJIHXRUUikhlVJKKSWllDoIoZSSUkstlVJaSql0ElIpqZXUUmqptZJSCaGkVkpJJaXSWkkltRJKSSWllFJLKYVUUkklhJJSKiW1llpKqbXWUkiplZRSSqml1FJKJaWQSkqplJJSaiWVlFJqIZWUSkkppNRKKaWkVEJJqaVSWkottZRKSam0VFJJpZSUSkkppVJKSymlEkpKqaWUWkkphZJSSimVklJLJbVUSgolpZRSSam0lFJLKZWSUgEAQAcOAAABRlRaiJ1mXHkEjihkmIACAABAAECACSAwQFAwCkGAMAIBAAAAAMAAAB8AAEcBEBHRnMEBQoLCAkODwwMAAAAAAAAAAAAAAIBPZ2dTAATQBwAAAAAAAGY+4D4CAAAANf8GWwkTDg4PDw8QEBG24JAgqwQA+qw0AJCRRUYWj3sAwqCZs1MJAHRLAQAApg6+oJltVQIASgEAAKKLAMKgmbNTCQB0SgEAAKrrG8KgmbNTCQD0oxwAALjcAsKgmbNTCQDW3wcAAO97AcKgmbNTCQDWj/IAAODtKwHCoJmzUwkA9C4lAAC4v78EsptVICsBgE7ZAACMnZ2zawk=";

        /// <summary>
        /// Returns null for every behaviour and loads nothing, so a ResourceBank can be built for
        /// sound resources without any game behaviour code.
        /// </summary>
        class NoBehaviours : IWorldObjectBehaviorFactory
        {
            public IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data) { return null; }
            public IActorBehaviour ProduceActorBehavior(string id, BehaviorData data) { return null; }
            public IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData data) { return null; }
            public CustomBuffProducer ProduceCustomBuff(uint id, BehaviorData data) { return null; }
            public void LoadActorBehavior(WorldNode world, SObject save, WorldActor actor) { }
        }

        [Fact]
        public void MusicStreamsTheOggThroughItsSourceUntilTheEnd()
        {
            // Without any OpenAL device there is nothing to stream to.
            if (!SoundEngine.Initialize(1f, 1f, 1f))
                return;
            // A fresh GUID-named folder keeps parallel or repeated runs from sharing files. The
            // folder is not removed afterwards.
            string assets = Path.Combine(Path.GetTempPath(), "snd" + Guid.NewGuid().ToString("N"), "assets");
            Directory.CreateDirectory(Path.Combine(assets, "sound"));
            // The soundbank declares a music entry "tone" whose source is the Ogg written next. It
            // is later addressed as "sound/music.xml:tone", the file path and the entry name
            // joined by a colon.
            File.WriteAllText(Path.Combine(assets, "sound", "music.xml"), "<soundbank><music name=\"tone\"><source res=\"sound/tone.ogg\"/></music></soundbank>");
            File.WriteAllBytes(Path.Combine(assets, "sound", "tone.ogg"), Convert.FromBase64String(Ogg));
            // The bank reads from the temporary assets folder, so LoadBaseResources sees only the
            // two files written above.
            var bank = new ResourceBank(new NoBehaviours(), new ResourceContext(assets));
            bank.LoadBaseResources();

            // The test asserts Playing immediately after Play returns, so the music must be marked
            // as playing before any data has been streamed.
            MusicInstance music = bank.GetResource<Music>("sound/music.xml:tone").Play(false);
            Assert.True(music.Playing);
            var clock = Stopwatch.StartNew();
            // Polls every 20 ms, with a 5 second cap so that a stream that never ends fails the
            // assertion below instead of hanging the run.
            while (music.Playing && clock.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            Assert.False(music.Playing);
            // The clip lasts a quarter second, so stopping in under 150 ms would mean it ended
            // before its data was played through.
            Assert.InRange(clock.ElapsedMilliseconds, 150, 5000);
            // Stop is called even though playback has already ended.
            music.Stop();
        }
    }

    /// <summary>
    /// Verifies that stat changes update the in-memory values at once but raise UserStatsStored
    /// only after the accumulated update time reaches the delay, and only once per batch.
    /// </summary>
    public class SteamStatsTests
    {
        [Fact]
        public void StatChangesAreStoredOnceTheirDelayHasRunOut()
        {
            Environment.SetEnvironmentVariable("STEAM_STANDIN_USER", "alice");
            // A unique data folder per run keeps stats from earlier runs from changing the
            // expected totals.
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Path.GetTempPath(), "steam" + Guid.NewGuid().ToString("N")));
            SteamManager.Initialize(null);
            // The user variable is cleared right after Initialize reads it, so later tests that
            // expect no Steam user are not affected.
            Environment.SetEnvironmentVariable("STEAM_STANDIN_USER", null);
            int stored = 0;
            // Counts each store that the Steam stats object reports.
            SteamManager.Steam.SteamInstance.Stats.UserStatsStored += value => stored++;

            SteamManager.IncrementStat("kills", 1);
            SteamManager.IncrementStat("kills", 1);
            // SetStatBigger keeps the larger value: 5 then 3 leaves the stat at 5, as the next
            // asserts confirm.
            SteamManager.SetStatBigger("combo", 5);
            SteamManager.SetStatBigger("combo", 3);
            Assert.Equal(2, SteamManager.GetStat("kills"));
            Assert.Equal(5, SteamManager.GetStat("combo"));

            // Three changes wait three seconds; the unchanged combo adds nothing.
            SteamManager.Update(2999);
            // 2999 ms in total is still short of the delay, and even this extra zero-length update
            // stores nothing.
            SteamManager.Update(0);
            Assert.Equal(0, stored);
            // Adding 1 ms brings the total to 3000 ms. The single store is counted only after the
            // following zero-length update has run.
            SteamManager.Update(1);
            SteamManager.Update(0);
            Assert.Equal(1, stored);
            // With no change since the last store, even 5000 ms more raises no second store.
            SteamManager.Update(5000);
            Assert.Equal(1, stored);
        }
    }
}
