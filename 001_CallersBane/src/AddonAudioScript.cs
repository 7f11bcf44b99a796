/*
 * Before each sound plays, the script looks in the external audio folder for a file named after
 * the sound path's last segment, trying .wav first and then .ogg. A file the checker reports as
 * modified is loaded and injected in place of that sound, and then playback proceeds as usual.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

public class AddonAudioScript : AudioScript {
    private FileModificationChecker fmcSound = new FileModificationChecker();
    private FileModificationChecker fmcTags = new FileModificationChecker();

    void Start() {
        base.Start();
        if (App.useExternalResources()) {
            // Creates the external folder up front when external resources are in use.
            Directory.CreateDirectory(AudioTestScene.getPath(string.Empty, string.Empty));
        }
    }

    protected override Sound PlaySound(string soundPath, AudioScript.ESoundType type, bool loop, bool fadeIn, float volume) {
        var fileName = soundPath;
        // Both slash styles are handled. For example, "Sounds/x/hit" becomes "hit".
        var lastSepIndex = Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\'));
        if (lastSepIndex >= 0) {
            fileName = fileName.Substring(lastSepIndex + 1, fileName.Length - lastSepIndex - 1);
        }
        var fullFilename = AudioTestScene.getPath(fileName, ".wav");
        // .ogg is tried only when tryInject reports no .wav file.
        if (!tryInject(fullFilename, soundPath)) {
            fullFilename = AudioTestScene.getPath(fileName, ".ogg");
            tryInject(fullFilename, soundPath);
        }
       return base.PlaySound(soundPath, type, loop, fadeIn, volume);
    }

    private bool tryInject(string fullFilename, string soundPath) {
        if (fmcSound.isModified(fullFilename)) {
            var www = new WWW("file://" + fullFilename);
            // The load is synchronous, so the sound waits until the file is read.
            while (!www.isDone) { //make sure it's downloaded
                Thread.Sleep(5);
            }
            AudioClip clip = www.GetAudioClip(false, false);
            InjectSound(soundPath, clip);
        }
        // Returns the checker's hadFile answer whether or not a reload happened.
        return fmcSound.hadFile(fullFilename);
    }
}
