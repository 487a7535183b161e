// Stand-in for the kiosk browser's script engine with the page functions that the client's jobs
// call through the job pool (start, job_start, test, file_disks, WindowsCmd). It runs with node:
// `node kiosk.js INSTALL_DIR`, evaluates the JavaScript read from standard input after these
// definitions and prints its value; an error is printed to standard error with exit code 1.
// The browser's own functions restart it with its configuration, test it, check its disk or
// prepare it for a logoff, restart or shutdown of the machine; these do the plain part and tell
// what they did or found.
const fs = require('fs'), path = require('path'), vm = require('vm');
const folder = process.argv[2], config = path.join(folder, 'kiosk.json');

function readConfiguration() {
  return Object.keys(JSON.parse(fs.readFileSync(config, 'utf8'))).length + ' settings of ' + config;
}
function start() { return 'started with ' + readConfiguration(); }
function job_start() { return 'job started with ' + readConfiguration(); }
function test() { return 'running with ' + readConfiguration(); }
function file_disks() {
  const disk = fs.statfsSync(folder);
  return disk.bavail * disk.bsize + ' bytes free for ' + folder;
}
function WindowsCmd(job) {
  const at = new Date(0);
  at.setUTCSeconds(Number(job.ExecuteAt));
  return job.WindowsCmd + ' at ' + at.toISOString().substr(11, 8) + ' UTC';
}
Object.assign(globalThis, { start, job_start, test, file_disks, WindowsCmd });

let code = '';
process.stdin.on('data', d => code += d).on('end', () => {
  try {
    const value = vm.runInThisContext(code);
    process.stdout.write(value === undefined ? '' : String(value));
  } catch (e) {
    process.stderr.write(String(e && e.message || e));
    process.exitCode = 1;
  }
});
