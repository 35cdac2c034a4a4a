/*
 * Turns MIDI file bytes into timed notes. All tracks are merged, note-on events are sorted by
 * tick, and one NoteData is made per distinct tick with its time in seconds. Tempo changes from
 * every track are sorted once and passed to TickToSeconds, which adds up time segment by segment
 * under each tempo. If reading fails, onError gets the exception message; otherwise onSuccess gets
 * the notes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;

namespace Evvezo.Data
{
    public static class NoteGeneration
    {
        /// <summary>
        /// Microseconds per quarter note used before any tempo event, which is 120 beats per
        /// minute.
        /// </summary>
        const int DEFAULT_TEMPO = 500000;

        public static void LoadFileContent(byte[] midiBytes, Difficulty difficulty, Action<List<NoteData>> onSuccess, Action<string> onError)
        {
            List<NoteData> notes = new List<NoteData>();
            try
            {
                MidiFile midi;
                using (MemoryStream stream = new MemoryStream(midiBytes))
                {
                    midi = new MidiFile(stream, false);
                }
                List<MidiEvent> events = new List<MidiEvent>();
                for (int i = 0; i < midi.Tracks; i++)
                {
                    events.AddRange(midi.Events[i]);
                }
                List<TempoEvent> tempos = events.OfType<TempoEvent>().OrderBy(e => e.AbsoluteTime).ToList();
                long lastTick = -1;
                foreach (NoteEvent note in events.Where(MidiEvent.IsNoteOn).Cast<NoteEvent>().OrderBy(e => e.AbsoluteTime))
                {
                    // Chords collapse here: only the first note-on in sorted order at a given tick
                    // is kept.
                    if (note.AbsoluteTime != lastTick)
                    {
                        lastTick = note.AbsoluteTime;
                        NoteData data = new NoteData();
                        data.timeAppear = (float)TickToSeconds(lastTick, tempos, midi.DeltaTicksPerQuarterNote);
                        data.nodeID = note.NoteNumber;
                        notes.Add(data);
                    }
                }
            }
            catch (Exception e)
            {
                onError(e.Message);
                return;
            }
            // Called outside the try, so an exception thrown by onSuccess does not reach onError.
            onSuccess(notes);
        }

        static double TickToSeconds(long tick, List<TempoEvent> tempos, int ticksPerQuarter)
        {
            double seconds = 0;
            long fromTick = 0;
            int tempo = DEFAULT_TEMPO;
            foreach (TempoEvent change in tempos)
            {
                // A change at exactly the target tick is not applied, because the time up to that
                // tick ran at the old tempo.
                if (change.AbsoluteTime >= tick)
                {
                    break;
                }
                seconds += (change.AbsoluteTime - fromTick) * (double)tempo / ticksPerQuarter / 1000000.0;
                fromTick = change.AbsoluteTime;
                tempo = change.MicrosecondsPerQuarterNote;
            }
            // Example: 480 ticks per quarter, tempo 500000, then a change to 250000 at tick 960.
            // Tick 1440 gives 960*500000/480/1e6 = 1.0 s, plus 480*250000/480/1e6 = 0.25 s, so
            // 1.25 s in all.
            return seconds + (tick - fromTick) * (double)tempo / ticksPerQuarter / 1000000.0;
        }
    }
}
