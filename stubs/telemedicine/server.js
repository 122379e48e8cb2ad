// Stand-in for the telemedicine servers that the upload client talks to: the image server, the
// PTC service, the AI service (it runs no model), the version file and the web viewer. It listens
// on 127.0.0.1:8903 and keeps what it receives in memory until it stops.
const http = require('http');
const fs = require('fs');
const path = require('path');
const busboy = require('busboy');
const dicomParser = require('dicom-parser');

const PORT = 8903;
const instances = [];         // { studyUid, sopInstanceUid } received by the image server
const records = {};           // telemedicineId -> bodies registered through DraveFenUploadAdd
const aiStarted = {};         // telemedicineId -> SOP Instance UIDs whose analysis was started

// Reads the file part named "file" of a multipart body.
function readUpload(req, done) {
  let bb;
  try {
    bb = busboy({ headers: req.headers });
  } catch (e) {
    return done(null);
  }
  let data = null;
  bb.on('file', (name, file) => {
    const chunks = [];
    file.on('data', (c) => chunks.push(c));
    file.on('end', () => { if (name === 'file') data = Buffer.concat(chunks); });
  });
  bb.on('close', () => done(data));
  bb.on('error', () => done(null));
  req.pipe(bb);
}

// Parses a Part 10 file, or a raw implicit VR little endian dataset without preamble.
// Returns null when the bytes are not DICOM.
function parseDicom(data) {
  if (!data) return null;
  try {
    const dataSet = dicomParser.parseDicom(new Uint8Array(data), { TransferSyntaxUID: '1.2.840.10008.1.2' });
    const tag = (t) => dataSet.string(t) || '';
    const result = {
      studyUid: tag('x0020000d'),
      sopInstanceUid: tag('x00080018'),
      studyDate: tag('x00080020'),
      studyTime: tag('x00080030'),
      accessionNumber: tag('x00080050'),
      modality: tag('x00080060'),
    };
    return result.sopInstanceUid ? result : null;
  } catch (e) {
    return null;
  }
}

function readBody(req, done) {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => done(Buffer.concat(chunks).toString('utf8')));
}

function send(res, status, type, text) {
  res.writeHead(status, { 'Content-Type': type });
  res.end(text);
}

function sendJson(res, value) {
  send(res, 200, 'application/json; charset=utf-8', JSON.stringify(value));
}

function ptcReply(resultCode, resultDesc, errorInfo, body) {
  return { header: { resultCode, resultDesc, errorInfo }, body: body === undefined ? {} : body };
}

function ptcService(text) {
  let request;
  try {
    request = JSON.parse(text);
  } catch (e) {
    return ptcReply('1', '请求格式错误', 'the body is not JSON: ' + e.message);
  }
  const header = request.header || {};
  const body = request.body || {};
  if (!header.accessToken) return ptcReply('1', '认证失败', 'accessToken is empty');
  if (!body.telemedicineId) return ptcReply('1', '参数错误', 'telemedicineId is empty');
  switch (request.action) {
    case 'DraveFenUploadAdd':
      (records[body.telemedicineId] || (records[body.telemedicineId] = [])).push(body);
      return ptcReply('0', '成功', '');
    case 'DraveFenUploadQuery':
      return ptcReply('0', '成功', '', records[body.telemedicineId] || []);
    default:
      return ptcReply('1', '参数错误', 'unknown action: ' + request.action);
  }
}

function escapeHtml(text) {
  return String(text).replace(/[&<>"]/g, (c) => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c]));
}

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const route = req.method + ' ' + url.pathname;
  if (route === 'POST /api/Image/UploadAndStoreDicom') {
    readUpload(req, (data) => {
      const result = parseDicom(data);
      if (!result) return send(res, 400, 'text/plain; charset=utf-8', 'not a DICOM file');
      instances.push({ studyUid: result.studyUid, sopInstanceUid: result.sopInstanceUid });
      sendJson(res, { Result: result });
    });
  } else if (route === 'POST /api/PTCService') {
    readBody(req, (text) => sendJson(res, ptcService(text)));
  } else if (route === 'POST /api/Ai/UploadAndLaunch') {
    const telemedicineId = url.searchParams.get('telemedicineId') || '';
    readUpload(req, (data) => {
      const result = parseDicom(data);
      if (!telemedicineId) return sendJson(res, { ret: 1, msg: 'telemedicineId is empty' });
      if (!result) return sendJson(res, { ret: 1, msg: 'not a DICOM file' });
      (aiStarted[telemedicineId] || (aiStarted[telemedicineId] = [])).push(result.sopInstanceUid);
      sendJson(res, { ret: 0, msg: 'analysis started for ' + telemedicineId });
    });
  } else if (route === 'GET /api/Ai/UploadAndLaunch') {
    // What was started for a consultation, for a look from outside the client.
    sendJson(res, { ret: 0, started: aiStarted[url.searchParams.get('telemedicineId') || ''] || [] });
  } else if (route === 'GET /version.txt') {
    send(res, 200, 'text/plain', fs.readFileSync(path.join(__dirname, 'version.txt')));
  } else if (route === 'GET /Garmedor/Viewer/Index') {
    const studyUid = url.searchParams.get('StudyUID') || '';
    const uids = instances.filter((i) => i.studyUid === studyUid).map((i) => i.sopInstanceUid);
    if (!uids.length) return send(res, 404, 'text/plain; charset=utf-8', 'no study ' + studyUid);
    send(res, 200, 'text/html; charset=utf-8', '<!DOCTYPE html><html><head><meta charset="utf-8"><title>Viewer</title></head><body><h1>Study '
      + escapeHtml(studyUid) + '</h1><ul>' + uids.map((u) => '<li>' + escapeHtml(u) + '</li>').join('') + '</ul></body></html>');
  } else {
    req.resume();
    send(res, 404, 'text/plain; charset=utf-8', 'not found');
  }
});

server.listen(PORT, '127.0.0.1', () => console.log('telemedicine stand-in listening on http://127.0.0.1:' + PORT));
