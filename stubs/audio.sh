#!/bin/bash
# Stand-in for the console's headset microphone and speakers on a machine without sound
# hardware: a PulseAudio daemon of its own with two null sinks. The monitor of sink "mic" is the
# default source (the microphone), fed in real time and in a loop by paplay from a WAV file;
# sink "speaker" is the default output (record what the game plays with
# `parecord -d speaker.monitor out.wav`). OpenAL delivers the first microphone samples 1-2 s
# after capture starts (the monitor's fragment latency).
# Usage (bash):  . stubs/audio.sh start voice.wav   (sourced, XDG_RUNTIME_DIR stays exported)
#                . stubs/audio.sh stop
#                bash stubs/audio.sh run voice.wav COMMAND...   (start, run, stop; COMMAND's status)
# Run as a command, export XDG_RUNTIME_DIR=${AUDIO_RUNTIME_DIR:-/tmp/pulse-game} for the game.
export XDG_RUNTIME_DIR="${AUDIO_RUNTIME_DIR:-/tmp/pulse-game}"
case "$1" in
start)
    mkdir -p -m 700 "$XDG_RUNTIME_DIR"
    pulseaudio --daemonize=yes --system=false --exit-idle-time=-1 -n \
        -L module-native-protocol-unix \
        -L "module-null-sink sink_name=speaker sink_properties=device.description=Speaker" \
        -L "module-null-sink sink_name=mic rate=44100 channels=1 sink_properties=device.description=Mic" &&
    pactl set-default-sink speaker &&
    pactl set-default-source mic.monitor &&
    { (while paplay -d mic "$2"; do :; done) >/dev/null 2>&1 &
      echo $! > "$XDG_RUNTIME_DIR/feeder.pid"; }
    ;;
stop)
    kill "$(cat "$XDG_RUNTIME_DIR/feeder.pid")" 2>/dev/null
    rm -f "$XDG_RUNTIME_DIR/feeder.pid"
    pulseaudio -k
    ;;
run)
    wav="$2"
    shift 2
    bash "${BASH_SOURCE[0]}" start "$wav" || exit 1
    "$@"
    status=$?
    bash "${BASH_SOURCE[0]}" stop
    exit $status
    ;;
*)
    echo "usage: . stubs/audio.sh start FILE.wav | stop | run FILE.wav COMMAND..." >&2
    ;;
esac
